// Stand-in for the ink runtime (Ink.Runtime): every call is handed on to inkjs run in a Jint engine.

using System;
using System.Globalization;
using System.IO;
using Acornima.Ast;
using Jint;
using Jint.Native;
using Jint.Native.Object;
using Jint.Runtime;

namespace Ink.Runtime
{
    /// <summary>
    /// One Jint engine running inkjs for one story: the bridge script, the cached JS functions and
    /// the value conversions between ink values and C# objects.
    /// </summary>
    internal sealed class InkJs
    {
        #region Bridge script

        // Runs after ink.js. inkjs only exports Story and InkList, so the value classes are taken
        // from a tiny story built here. The patches: Value.Create passes ink values through (so a
        // whole float stays a float), negative whole floats ("-5.0" in the JSON) load as floats,
        // float arithmetic stays float, external functions see the typed ink values of their
        // arguments, and observers receive the ink value rather than the bare JS value.
        const string BridgeScript = """
            var __inkWarning = "";
            var console = {
                log: function () {},
                warn: function (m) { __inkWarning = String(m); },
                error: function (m) { __inkWarning = String(m); },
                trace: null
            };
            // Without Proxy, variablesState is a plain object and inkjs's variable reads skip a trap.
            delete globalThis.Proxy;
            var __ink = (function () {
                var Story = inkjs.Story;
                var boot = new Story({ inkVersion: 21, listDefs: {},
                    root: [["ev", 1, "+", { "^->": "0" }, { "list": {} }, "/ev", "done", null], "done", null] });
                var items = boot.mainContentContainer.content[0].content;
                var IntValue = items[1].constructor, Native = items[2].constructor;
                var DivertTargetValue = items[3].constructor, ListValue = items[4].constructor;
                var Path = items[3].value.constructor;
                var AbstractValue = IntValue;
                while (!Object.prototype.hasOwnProperty.call(AbstractValue, "Create"))
                    AbstractValue = Object.getPrototypeOf(AbstractValue);
                var create = AbstractValue.Create;
                var FloatValue = create(1.5).constructor;
                var StringValue = create("s").constructor;
                var BoolValue = create(true).constructor;
                AbstractValue.Create = function (v, t) { return v instanceof AbstractValue ? v : create.call(this, v, t); };

                var negativeFloat = /^-[0-9]+\.[0-9]+f$/;
                var exists = Native.CallExistsWithName, withName = Native.CallWithName;
                Native.CallExistsWithName = function (n) { return negativeFloat.test(n) || exists.call(this, n); };
                Native.CallWithName = function (n) { return negativeFloat.test(n) ? new FloatValue(parseFloat(n)) : withName.call(this, n); };

                // inkjs makes a binary float operation with a whole result (19.0 + 1.0) an int.
                var callType = Native.prototype.CallType;
                Native.prototype.CallType = function (params) {
                    var r = callType.call(this, params);
                    return params.length === 2 && params[0] instanceof FloatValue && r instanceof IntValue ? new FloatValue(r.value) : r;
                };

                var callExternal = Story.prototype.CallExternalFunction;
                Story.prototype.CallExternalFunction = function (name, count) {
                    var stack = this.state.evaluationStack;
                    this.__args = stack.slice(stack.length - count);
                    return callExternal.call(this, name, count);
                };
                Story.prototype.VariableStateDidChangeEvent = function (name, value) {
                    var observers = this._variableObservers === null ? undefined : this._variableObservers.get(name);
                    if (observers !== undefined)
                        for (var i = 0; i < observers.length; i++) observers[i](name, value);
                };

                return {
                    Story: Story, IntValue: IntValue, FloatValue: FloatValue, StringValue: StringValue,
                    BoolValue: BoolValue, DivertTargetValue: DivertTargetValue, ListValue: ListValue,
                    get: function (story, name) {
                        var vs = story.state.variablesState, v = null;
                        if (vs.patch !== null) { var r = vs.patch.TryGetGlobal(name, null); if (r.exists) v = r.result; }
                        if (v === null) { v = vs._globalVariables.get(name); if (v === undefined) v = vs._defaultGlobalVariables.get(name); }
                        return v === undefined ? null : v;
                    },
                    set: function (story, name, value) { story.state.variablesState.$(name, value); },
                    bind: function (story, name, host) {
                        story.BindExternalFunctionGeneral(name, function () { return host(story.__args); }, false);
                    },
                    divert: function (s) { return new DivertTargetValue(new Path(s)); },
                    text: function (v) { return String(v); }
                };
            })();
            """;

        static readonly Lazy<Prepared<Script>> s_inkScript = new Lazy<Prepared<Script>>(
            () => Engine.PrepareScript(File.ReadAllText(FindInkJs()), "inkjs/dist/ink.js"));
        static readonly Lazy<Prepared<Script>> s_bridgeScript = new Lazy<Prepared<Script>>(
            () => Engine.PrepareScript(BridgeScript, "ink-bridge.js"));

        /// <summary>ink.js next to the assembly, else the nearest node_modules copy above it.</summary>
        static string FindInkJs()
        {
            string local = System.IO.Path.Combine(AppContext.BaseDirectory, "inkjs", "dist", "ink.js");
            if (File.Exists(local))
                return local;
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string candidate = System.IO.Path.Combine(dir.FullName, "node_modules", "inkjs", "dist", "ink.js");
                if (File.Exists(candidate))
                    return candidate;
            }
            throw new FileNotFoundException("inkjs/dist/ink.js not found next to the assembly or in a parent node_modules", local);
        }

        #endregion

        #region Engine and cached functions

        public readonly Engine engine;
        /// <summary>inkjs.Story and the bridge helpers (see BridgeScript).</summary>
        public readonly JsValue storyClass, getFn, setFn, bindFn, divertFn, textFn;
        readonly JsValue _intClass, _floatClass, _stringClass, _boolClass;
        readonly ObjectInstance _intProto, _floatProto, _stringProto, _boolProto, _divertProto, _listProto;

        static readonly JsString s_value = new JsString("value");
        static readonly JsString s_componentsString = new JsString("componentsString");

        public InkJs()
        {
            // Default options: no timeout, no recursion limit (inkjs keeps ink's call stack as
            // data, so JS recursion stays shallow).
            engine = new Engine();
            engine.Execute(s_inkScript.Value);
            engine.Execute(s_bridgeScript.Value);
            ObjectInstance bridge = engine.GetValue("__ink").AsObject();
            storyClass = bridge.Get("Story");
            getFn = bridge.Get("get");
            setFn = bridge.Get("set");
            bindFn = bridge.Get("bind");
            divertFn = bridge.Get("divert");
            textFn = bridge.Get("text");
            _intClass = bridge.Get("IntValue");
            _floatClass = bridge.Get("FloatValue");
            _stringClass = bridge.Get("StringValue");
            _boolClass = bridge.Get("BoolValue");
            _intProto = Proto(_intClass);
            _floatProto = Proto(_floatClass);
            _stringProto = Proto(_stringClass);
            _boolProto = Proto(_boolClass);
            _divertProto = Proto(bridge.Get("DivertTargetValue"));
            _listProto = Proto(bridge.Get("ListValue"));
        }

        static ObjectInstance Proto(JsValue _class)
        {
            return _class.Get("prototype").AsObject();
        }

        /// <summary>Calls a JS function, turning a JS error into a StoryException with ink's message.</summary>
        public JsValue Call(JsValue _fn, JsValue _this, params JsValue[] _args)
        {
            try
            {
                return engine.Call(_fn, _this, _args);
            }
            catch (JavaScriptException e)
            {
                throw Wrap(e);
            }
        }

        public StoryException Wrap(JavaScriptException _e)
        {
            string message = _e.Message;
            if (string.IsNullOrEmpty(message))
                message = engine.GetValue("__inkWarning").ToString();
            return new StoryException(message, _e);
        }

        #endregion

        #region Value conversion

        /// <summary>
        /// An ink value (inkjs Value object) as C# ink hands it out: int, float, string, bool, Path;
        /// a list comes back as its text. The kind is read from the value's class, not the JS number.
        /// </summary>
        public object ToClr(JsValue _inkValue)
        {
            if (!(_inkValue is ObjectInstance value))
                return null;
            ObjectInstance proto = value.Prototype;
            JsValue raw = value.Get(s_value);
            if (proto == _intProto)
                return (int)raw.AsNumber();
            if (proto == _floatProto)
                return (float)raw.AsNumber();
            if (proto == _stringProto)
                return raw.AsString();
            if (proto == _boolProto)
                return raw.AsBoolean();
            if (proto == _divertProto)
                return new Path(raw.Get(s_componentsString).AsString());
            if (proto == _listProto)
                return engine.Call(textFn, JsValue.Undefined, new[] { raw }).AsString();
            return raw.ToObject();
        }

        /// <summary>A C# value as an inkjs Value object (int stays int, float stays float), or null if it has no ink kind.</summary>
        public JsValue ToInk(object _value)
        {
            switch (_value)
            {
                case int i:
                    return engine.Construct(_intClass, new JsValue[] { JsNumber.Create(i) });
                case long l:
                    return engine.Construct(_intClass, new JsValue[] { JsNumber.Create((int)l) });
                case float f:
                    return engine.Construct(_floatClass, new JsValue[] { JsNumber.Create(ShortestDouble(f)) });
                case double d:
                    return engine.Construct(_floatClass, new JsValue[] { JsNumber.Create(ShortestDouble((float)d)) });
                case string s:
                    return engine.Construct(_stringClass, new JsValue[] { new JsString(s) });
                case bool b:
                    return engine.Construct(_boolClass, new JsValue[] { b ? JsBoolean.True : JsBoolean.False });
                case Path p:
                    return engine.Call(divertFn, JsValue.Undefined, new JsValue[] { new JsString(p.componentsString) });
                default:
                    return null;
            }
        }

        /// <summary>The double that prints like the float (0.1f becomes 0.1, not 0.10000000149).</summary>
        static double ShortestDouble(float _f)
        {
            return double.Parse(_f.ToString("R", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        #endregion
    }
}
