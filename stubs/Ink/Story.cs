// Stand-in for the ink runtime (Ink.Runtime): every call is handed on to inkjs run in a Jint engine.

using System;
using System.Collections.Generic;
using Jint;
using Jint.Native;
using Jint.Runtime;
using Jint.Runtime.Interop;

namespace Ink.Runtime
{
    /// <summary>A compiled ink story, played by inkjs's Story in a Jint engine of its own.</summary>
    public class Story
    {
        /// <summary>Called with the variable's name and new value when an observed global changes.</summary>
        public delegate void VariableObserver(string variableName, object newValue);

        #region Fields

        readonly InkJs _js;
        readonly JsValue _story;
        readonly JsValue _continueFn, _chooseFn, _observeFn, _observerHost;
        readonly Dictionary<string, List<VariableObserver>> _observers = new Dictionary<string, List<VariableObserver>>();
        List<Choice> _choices;
        List<string> _tags;

        static readonly JsString s_canContinue = new JsString("canContinue");
        static readonly JsString s_currentChoices = new JsString("currentChoices");
        static readonly JsString s_currentTags = new JsString("currentTags");
        static readonly JsString s_currentErrors = new JsString("currentErrors");
        static readonly JsString s_text = new JsString("text");
        static readonly JsString s_index = new JsString("index");

        #endregion

        #region Construction

        /// <summary>Loads the story from the JSON written by the ink compiler.</summary>
        public Story(string _json)
        {
            _js = new InkJs();
            try
            {
                _story = _js.engine.Construct(_js.storyClass, new JsValue[] { new JsString(_json) });
            }
            catch (JavaScriptException e)
            {
                throw _js.Wrap(e);
            }
            _continueFn = _story.Get("Continue");
            _chooseFn = _story.Get("ChooseChoiceIndex");
            _observeFn = _story.Get("ObserveVariable");
            _observerHost = new ClrFunction(_js.engine, "observer", OnVariableChanged);
            variablesState = new VariablesState(_js, _story);
        }

        #endregion

        #region Flow

        /// <summary>Runs the story on to the next line and returns its text.</summary>
        public string Continue()
        {
            _choices = null;
            _tags = null;
            return _js.Call(_continueFn, _story).AsString();
        }

        /// <summary>True while there is more content before the next choices or the end.</summary>
        public bool canContinue
        {
            get { return Get(s_canContinue).AsBoolean(); }
        }

        /// <summary>The visible choices (a new list, as in C# ink); the same Choice objects come back until the story moves on.</summary>
        public List<Choice> currentChoices
        {
            get
            {
                if (_choices == null)
                {
                    JsArray choices = Get(s_currentChoices).AsArray();
                    _choices = new List<Choice>((int)choices.Length);
                    for (uint i = 0; i < choices.Length; i++)
                    {
                        JsValue c = choices[i];
                        _choices.Add(new Choice(c.Get(s_text).AsString(), (int)c.Get(s_index).AsNumber()));
                    }
                }
                return new List<Choice>(_choices);
            }
        }

        /// <summary>Tags of the line the last Continue returned.</summary>
        public List<string> currentTags
        {
            get
            {
                if (_tags == null)
                    _tags = ToStrings(Get(s_currentTags)) ?? new List<string>();
                return _tags;
            }
        }

        /// <summary>Runtime errors recorded by ink, or null when there are none.</summary>
        public List<string> currentErrors
        {
            get
            {
                List<string> errors = ToStrings(Get(s_currentErrors));
                return errors != null && errors.Count > 0 ? errors : null;
            }
        }

        /// <summary>Takes the choice with this index; Continue then runs its content.</summary>
        public void ChooseChoiceIndex(int _choiceIdx)
        {
            _choices = null;
            _tags = null;
            _js.Call(_chooseFn, _story, JsNumber.Create(_choiceIdx));
        }

        /// <summary>The story's global variables by name.</summary>
        public VariablesState variablesState { get; }

        JsValue Get(JsString _property)
        {
            try
            {
                return _story.Get(_property);
            }
            catch (JavaScriptException e)
            {
                throw _js.Wrap(e);
            }
        }

        static List<string> ToStrings(JsValue _array)
        {
            if (!_array.IsArray())
                return null;
            JsArray array = _array.AsArray();
            var list = new List<string>((int)array.Length);
            for (uint i = 0; i < array.Length; i++)
                list.Add(array[i].ToString());
            return list;
        }

        #endregion

        #region External functions

        /// <summary>
        /// Binds an EXTERNAL function that gets its arguments as they come from ink. Every bound
        /// function runs once per call and never during lookahead (lookaheadSafe false).
        /// </summary>
        public void BindExternalFunctionGeneral(string _funcName, Func<object[], object> _func)
        {
            var host = new ClrFunction(_js.engine, _funcName, (_this, _args) =>
            {
                JsArray values = _args[0].AsArray();
                var args = new object[values.Length];
                for (uint i = 0; i < values.Length; i++)
                    args[i] = _js.ToClr(values[i]);
                object result = _func(args);
                if (result == null)
                    return JsValue.Null;
                return _js.ToInk(result) ?? throw new StoryException("Could not create ink value from returned object of type " + result.GetType());
            });
            _js.Call(_js.bindFn, JsValue.Undefined, _story, new JsString(_funcName), host);
        }

        public void BindExternalFunction(string _funcName, Func<object> _func)
        {
            BindExternalFunctionGeneral(_funcName, _args => { Args(_args, 0); return _func(); });
        }

        public void BindExternalFunction(string _funcName, Action _act)
        {
            BindExternalFunctionGeneral(_funcName, _args => { Args(_args, 0); _act(); return null; });
        }

        public void BindExternalFunction<T1>(string _funcName, Func<T1, object> _func)
        {
            BindExternalFunctionGeneral(_funcName, _args => _func(Arg<T1>(Args(_args, 1), 0)));
        }

        public void BindExternalFunction<T1>(string _funcName, Action<T1> _act)
        {
            BindExternalFunctionGeneral(_funcName, _args => { _act(Arg<T1>(Args(_args, 1), 0)); return null; });
        }

        public void BindExternalFunction<T1, T2>(string _funcName, Func<T1, T2, object> _func)
        {
            BindExternalFunctionGeneral(_funcName, _args => _func(Arg<T1>(Args(_args, 2), 0), Arg<T2>(_args, 1)));
        }

        public void BindExternalFunction<T1, T2>(string _funcName, Action<T1, T2> _act)
        {
            BindExternalFunctionGeneral(_funcName, _args => { _act(Arg<T1>(Args(_args, 2), 0), Arg<T2>(_args, 1)); return null; });
        }

        public void BindExternalFunction<T1, T2, T3>(string _funcName, Func<T1, T2, T3, object> _func)
        {
            BindExternalFunctionGeneral(_funcName, _args => _func(Arg<T1>(Args(_args, 3), 0), Arg<T2>(_args, 1), Arg<T3>(_args, 2)));
        }

        public void BindExternalFunction<T1, T2, T3>(string _funcName, Action<T1, T2, T3> _act)
        {
            BindExternalFunctionGeneral(_funcName, _args => { _act(Arg<T1>(Args(_args, 3), 0), Arg<T2>(_args, 1), Arg<T3>(_args, 2)); return null; });
        }

        /// <summary>Checks the argument count ink passed, as C# ink's typed bindings do.</summary>
        static object[] Args(object[] _args, int _count)
        {
            if (_args.Length != _count)
                throw new StoryException("External function expected " + _count + " argument(s), got " + _args.Length);
            return _args;
        }

        static T Arg<T>(object[] _args, int _index)
        {
            return (T)TryCoerce<T>(_args[_index]);
        }

        /// <summary>Argument coercion of C# ink's typed bindings: float to int rounds, int to float, int/bool swap, anything to string.</summary>
        static object TryCoerce<T>(object _value)
        {
            if (_value == null || _value is T)
                return _value;
            if (_value is float f && typeof(T) == typeof(int))
                return (int)Math.Round(f);
            if (_value is int i && typeof(T) == typeof(float))
                return (float)i;
            if (_value is int n && typeof(T) == typeof(bool))
                return n != 0;
            if (_value is bool b && typeof(T) == typeof(int))
                return b ? 1 : 0;
            if (typeof(T) == typeof(string))
                return _value.ToString();
            throw new StoryException("Failed to cast " + _value.GetType().Name + " to " + typeof(T).Name);
        }

        #endregion

        #region Variable observers

        /// <summary>
        /// Calls _observer whenever the global changes, from ink or from variablesState (changes made
        /// during Continue are reported once it returns). Several observers per variable are kept.
        /// </summary>
        public void ObserveVariable(string _variableName, VariableObserver _observer)
        {
            if (!_observers.TryGetValue(_variableName, out List<VariableObserver> list))
            {
                _js.Call(_observeFn, _story, new JsString(_variableName), _observerHost);
                list = new List<VariableObserver>();
                _observers.Add(_variableName, list);
            }
            list.Add(_observer);
        }

        JsValue OnVariableChanged(JsValue _this, JsValue[] _args)
        {
            string name = _args[0].AsString();
            object value = _js.ToClr(_args[1]);
            foreach (VariableObserver observer in _observers[name].ToArray())
                observer(name, value);
            return JsValue.Undefined;
        }

        #endregion
    }
}
