/*
 * Connects an Ink story to the game's inventories, characters, event decks, map and rune capsule.
 * Init stores the shared objects in static fields, turns capsule rune events into story variable
 * writes, and exposes one set of handlers twice. The first form is Ink external functions named
 * "ext_…". The second is "$…" custom functions, looked up by name, whose string arguments are
 * coerced before the call and whose results are copied into OUTPUT_0, OUTPUT_1 and so on. After
 * the story calls ext_InitializationCallback, observers push story variable changes back to the
 * storyteller, trailer and capsule. Handlers with a second result, such as a query count or
 * location coordinates, write it to a named story variable. Init must run before any handler,
 * since they all read the static fields it sets.
 */
#pragma warning disable
using System;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using Ink.Runtime;
using Ink;
using UnityEngine.UI;
using Swing.Tools;

namespace Swing.ELRIVIO
{
    public static class InkBridge
    {
        /// <summary>
        /// These constants are names of global variables in the Ink story, read or written through
        /// story.variablesState; the story has to declare each one this code touches.
        /// </summary>
        public const string INKVAR_QUERY_COUNT = "QUERY_COUNT";
        /// <summary>
        /// RunCustomFunction appends the result index to this prefix, so a one-value result is
        /// written to "OUTPUT_0".
        /// </summary>
        public const string INKVAR_CUSTOMFUNCTIONOUTPUT = "OUTPUT_";
        public const string INKVAR_CHOICE_OBJECT = "CHOICE_OBJECT";
        public const string INKVAR_CHOICE_NAME = "CHOICE_NAME_RAW";
        public const string INKVAR_CHOICE_INAPPROPRIATE = "CHOICE_INAPPROPRIATE";
        public const string INKVAR_INVENTORY = "INVENTORY";
        public const string INKVAR_COMPANIONS = "COMPANIONS";
        public const string INKVAR_ENTRYPOINT_ID = "LAST_EVENT_ID";
        public const string INKVAR_LAST_EVENT_DURATION = "LAST_EVENT_DURATION";
        public const string INKVAR_DECK_ENCOUNTERS = "ENCOUNTERS_DECK";
        public const string INKVAR_DECK_INTERLUDES = "INTERLUDES_DECK";
        public const string INKVAR_DECK_LOCATION = "LOCATION_DECK";
        public const string INKVAR_DECK_LOCATIONID = "LOCATION_ID";
        public const string INKVAR_TIMEOFDAY = "TIME_HOUR";
        public const string INKVAR_RUNESLEFT = "RUNES_LEFT";
        public const string INKVAR_RUNESGOOD = "RUNES_GOOD";
        public const string INKVAR_RUNESBAD = "RUNES_BAD";
        public const string INKVAR_CARAVANSPEED = "G_CARAVAN_SPEED";
        public const string INKVAR_CONSISTENCY = "G_CONSISTENCY";
        public const string INKVAR_COORDINATES_X = "COORDINATES_X";
        public const string INKVAR_COORDINATES_Y = "COORDINATES_Y";
        public const string INKVAR_LOCATION_X = "LOCATION_X";
        public const string INKVAR_LOCATION_Y = "LOCATION_Y";
        public const string INKVAR_LOCATION_DISTANCE = "LOCATION_DISTANCE";
        public const string INKVAR_LAST_RUNE = "LAST_RUNE";
        public const string INK_NULLVALUE = "NULL";
        public const string INKACTION_GAINITEM = "GAIN_ITEM";
        public const string INKACTION_LOOSEITEM = "LOOSE_ITEM";
        public const string INKVAR_CHOICE_COUNT = "OBJECT_CHOICES";
        public const string INKVAR_DAYS_ELAPSED = "DAYS_ELAPSED";
        public const string INKVAR_DOINTRO = "DO_INTRO";

        private static GameManager gameManager;

        /// <summary>
        /// Set by Init and read by every handler; all results and side values travel through its
        /// variablesState.
        /// </summary>
        private static Story story;
        private static EnumerableDatabase inventory;
        private static EnumerableDatabase companions;
        private static Storyteller storyteller;
        /// <summary>
        /// Set by ink_DrawEvent on every draw, even to null, and read by NewEntryPoint to decide
        /// which quest newly created events name as their source.
        /// </summary>
        private static Quest lastDrawnQuest;
        private static EntryPoint lastDrawnEntryPoint;
        private static Map map;
        private static Capsule capsule;
        private static CharacterAliases characterAliases;
        private static ReferenceLibrary referenceLibrary;

        /// <summary>
        /// These three registries stay parallel: the dictionary finds the delegate by name, and the
        /// two lists keep names and argument names at the same index, in registration order, for
        /// ReferenceLibrary.
        /// </summary>
        private static Dictionary<string, CustomFunction> customFunctionFinder = new Dictionary<string, CustomFunction>();
        private static List<string> customFunctionsNames = new List<string>();
        private static List<string[]> customFunctionsArgNames = new List<string[]>();


        public static System.Action onWipe;

        /// <summary>
        /// Receives the raw string arguments of a "$" call and returns the values to store as
        /// OUTPUT_n, or null when the wrapped handler returns nothing.
        /// </summary>
        private delegate object[] CustomFunction(string[] args);
        /// <summary>
        /// The value is coerced from a story variable; SetVariableObserver passes true for the flag
        /// on every call it makes.
        /// </summary>
        private delegate void InkCallback<T>(T value, bool silent);

        /// <summary>
        /// Seeds argument-less ext_Random calls. It starts at 0 on each program run, so that
        /// sequence repeats from run to run.
        /// </summary>
        private static int inkRandomIterator = 0;

        /// <summary>
        /// Fields are assigned before the capsule callbacks and bindings, because those lambdas and
        /// handlers read the static fields when they run, not when they are created.
        /// </summary>
        public static void Init(Story _story, EnumerableDatabase _inventory, EnumerableDatabase _companions, Storyteller _storyteller, CharacterAliases _characterAliases, Map _map, Capsule _capsule)
        {
            referenceLibrary = ReferenceLibrary.Instance();
            story = _story;
            companions = _companions;
            inventory = _inventory;
            storyteller = _storyteller;
            characterAliases = _characterAliases;
            map = _map;
            capsule = _capsule;

            // LAST_RUNE codes set here are 1 for a good rune, -1 for a bad one, 0 for onWeirdRune
            // and 2 for onManyRunes. Only good and bad runes also bump a counter, and that write
            // fires the matching observer installed in ink_InitializationCallback.
            capsule.onGoodRune = (i) =>
            {
                story.variablesState[INKVAR_LAST_RUNE] = 1;
                // The unboxing cast requires RUNES_GOOD to hold an int in the story; a float value
                // there would make the cast throw.
                story.variablesState[INKVAR_RUNESGOOD] = (int)story.variablesState[INKVAR_RUNESGOOD] + 1;
            };
            capsule.onBadRune = (i) =>
            {
                story.variablesState[INKVAR_LAST_RUNE] = -1;
                story.variablesState[INKVAR_RUNESBAD] = (int)story.variablesState[INKVAR_RUNESBAD] + 1;
            };
            capsule.onWeirdRune = () =>
            {
                story.variablesState[INKVAR_LAST_RUNE] = 0;
            };
            capsule.onManyRunes = () =>
            {
                story.variablesState[INKVAR_LAST_RUNE] = 2;
            };

            BindInkFunctions();
            BindCustomFunctions();
        }

        /// <summary>
        /// The typed overloads let the Ink runtime convert arguments to the listed types. The
        /// General ones hand over an object[] of the values as Ink supplies them, which is why
        /// those handlers test for int versus float themselves.
        /// </summary>
        private static void BindInkFunctions()
        {
            story.BindExternalFunction("ext_InitializationCallback", ink_InitializationCallback);
            story.BindExternalFunction<int, string, object>("ext_SetValue", ink_SetValue);
            story.BindExternalFunction<int, string, object>("ext_IncrementValue", ink_IncrementValue);
            story.BindExternalFunction<int, string>("ext_GetValue", ink_GetValue);
            story.BindExternalFunction<string>("ext_NewObj", ink_NewObject);
            story.BindExternalFunction<string, string, bool>("ext_NewChar", ink_NewCharacter);
            story.BindExternalFunction<string, int>("ext_UseChar", ink_UseCharacter);
            story.BindExternalFunction("ext_PurgeChar", ink_PurgeAliases);
            story.BindExternalFunction<string>("ext_GetCharInventory", ink_GetCharacterInventory);
            story.BindExternalFunction<int, string>("ext_CountObj", ink_GetObjCount);
            story.BindExternalFunction<int, string, int>("ext_GetObj", ink_GetObj);
            story.BindExternalFunction<int, int>("ext_HasObj", ink_HasObj);
            story.BindExternalFunction<int, int>("ext_AddObj", ink_AddObj);
            story.BindExternalFunction<int, int>("ext_RemoveObj", ink_RemObj);
            story.BindExternalFunction<int, string>("ext_Query", ink_Query);
            story.BindExternalFunction<int>("ext_QueryCount", ink_QueryCount);
            story.BindExternalFunction<int, int>("ext_QueryGet", ink_QueryElement);
            story.BindExternalFunction<int, int>("ext_CombineQueries", ink_CombineQueries);
            story.BindExternalFunction<int, int>("ext_SubtractQueries", ink_SubtractQueries);
            story.BindExternalFunction<int>("ext_DrawEvent", ink_DrawEvent);
            story.BindExternalFunction<int>("ext_DiscardEvent", ink_DiscardEvent);
            // Token, ticket and deck creation, random hashing and location-at-distance take a
            // variable or mixed argument list, so they use the General binding.
            story.BindExternalFunctionGeneral("ext_NewToken", ink_NewToken);
            story.BindExternalFunctionGeneral("ext_NewTicket", ink_NewTicket);
            story.BindExternalFunctionGeneral("ext_NewWeightedDeck", ink_NewWeightedDeck);
            story.BindExternalFunctionGeneral("ext_NewShuffledDeck", ink_NewShuffledDeck);
            story.BindExternalFunction<int>("ext_GetLocationDirection", ink_GetLocationDirection);
            story.BindExternalFunction<string, int, int>("ext_CreateLocation", ink_CreateLocation);
            story.BindExternalFunctionGeneral("ext_CreateLocationAtDistance", ink_CreateLocationAtDistance);
            story.BindExternalFunction<int, int>("ext_SetTrailerPosition", ink_SetTrailerPosition);
            story.BindExternalFunction<int, int>("ext_GetTerrainType", ink_GetTerrainType);
            story.BindExternalFunction<int>("ext_GetLocationTemplateDeck", ink_GetLocationTemplateDeck);
            story.BindExternalFunctionGeneral("ext_Random", ink_RandomHash);
            story.BindExternalFunction<float>("ext_Floor", ink_Floor);
            if (System.Diagnostics.Debugger.IsAttached)
                UnityEngine.Debug.Log("Debugger Is Attached!");
        }

        /// <summary>
        /// Clearing all three registries first lets this run again without Dictionary.Add throwing
        /// on names already present; the lists are rebuilt in the same order.
        /// </summary>
        public static void BindCustomFunctions()
        {
            customFunctionFinder.Clear();
            customFunctionsNames.Clear();
            customFunctionsArgNames.Clear();

            // ink_InitializationCallback returns object, so this resolves to the Func<TResult>
            // wrapper and its 0 lands in OUTPUT_0.
            RegisterCustomFunction("$InitializationCallback", CreateCustomFunction(ink_InitializationCallback));

            // Overloads are picked by the handler's shape. ink_SetValue is void, so <int, string,
            // object> selects the three-argument Action wrapper and nothing is written back.
            // ink_GetValue returns object from two parameters, so the same type list selects
            // Func<T1, T2, TResult>.
            RegisterCustomFunction("$SetValue", CreateCustomFunction<int, string, object>(ink_SetValue), "objId", "path", "value");
            RegisterCustomFunction("$IncrementValue", CreateCustomFunction<int, string, object>(ink_IncrementValue), "objId", "path", "value");
            RegisterCustomFunction("$GetValue", CreateCustomFunction<int, string, object>(ink_GetValue), "objId", "path");
            RegisterCustomFunction("$NewObj", CreateCustomFunction<string, object>(ink_NewObject), "templateId");
            RegisterCustomFunction("$GetSpecialValue", CreateCustomFunction<int, string, object>(ink_GetSpecialValue), "objId", "path");
            RegisterCustomFunction("$SetSpecialValue", CreateCustomFunction<int, string, object>(ink_SetSpecialValue), "objId", "path", "value");

            RegisterCustomFunction("$NewChar", CreateCustomFunction<string, string, bool, object>(ink_NewCharacter), "alias", "templateId", "temp");
            RegisterCustomFunction("$UseChar", CreateCustomFunction<string, int>(ink_UseCharacter), "alias", "id");
            RegisterCustomFunction("$PurgeChar", CreateCustomFunction(ink_PurgeAliases));
            RegisterCustomFunction("$GetCharInventory", CreateCustomFunction<string, object>(ink_GetCharacterInventory), "alias");
            RegisterCustomFunction("$CountObj", CreateCustomFunction<int, string, object>(ink_GetObjCount), "inventoryId", "name");
            RegisterCustomFunction("$GetObj", CreateCustomFunction<int, string, int, object>(ink_GetObj), "inventoryId", "name", "number");
            RegisterCustomFunction("$HasObj", CreateCustomFunction<int, int, object>(ink_HasObj), "inventoryId", "objId");
            RegisterCustomFunction("$AddObj", CreateCustomFunction<int, int>(ink_AddObj), "inventoryId", "objId");
            RegisterCustomFunction("$RemObj", CreateCustomFunction<int, int, object>(ink_RemObj), "inventoryId", "objId");
            RegisterCustomFunction("$Query", CreateCustomFunction<int, string, object>(ink_Query), "inventoryId", "request");
            RegisterCustomFunction("$QueryCount", CreateCustomFunction<int, object>(ink_QueryCount), "queryId");
            RegisterCustomFunction("$QueryGet", CreateCustomFunction<int, int, object>(ink_QueryElement), "queryId", "number");
            RegisterCustomFunction("$CombineQueries", CreateCustomFunction<int, int, object>(ink_CombineQueries), "queryA", "queryB");
            RegisterCustomFunction("$SubtractQueries", CreateCustomFunction<int, int, object>(ink_SubtractQueries), "queryA", "queryB");
            RegisterCustomFunction("$DrawEvent", CreateCustomFunction<int, object>(ink_DrawEvent), "deckId");
            RegisterCustomFunction("$DiscardEvent", CreateCustomFunction<int>(ink_DiscardEvent), "id");
            // The eight types match the eight parameters in order: a Path, then weight as float
            // for tokens but priority as int for tickets, five ints, and a float duration.
            RegisterCustomFunction("$NewToken", CreateCustomFunctionGeneral(ink_NewToken, typeof(Path), typeof(float), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int), typeof(float)), "event", "weight", "minCooldown", "maxCooldown", "minObso", "maxObso", "deckId", "duration");
            RegisterCustomFunction("$NewTicket", CreateCustomFunctionGeneral(ink_NewTicket, typeof(Path), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int), typeof(int), typeof(float)), "event", "prio", "minCooldown", "maxCooldown", "minObso", "maxObso", "deckId", "duration");
            // Only string and int are listed, so the last type, int, also covers weight and
            // oneTime; ink_NewWeightedDeck therefore reads oneTime as an int and tests it against
            // zero.
            RegisterCustomFunction("$NewWeightedDeck", CreateCustomFunctionGeneral(ink_NewWeightedDeck, typeof(string), typeof(int)), "name", "parentDeckId", "weight", "oneTime");
            // Here bool is listed for the fourth argument, matching the bool cast in
            // ink_NewShuffledDeck.
            RegisterCustomFunction("$NewShuffledDeck", CreateCustomFunctionGeneral(ink_NewShuffledDeck, typeof(string), typeof(int), typeof(int), typeof(bool)), "name", "parentDeckId", "weight", "oneTime");
            RegisterCustomFunction("$GetLocationDirection", CreateCustomFunction<int, object>(ink_GetLocationDirection), "id");
            RegisterCustomFunction("$CreateLocation", CreateCustomFunction<string, int, int, object>(ink_CreateLocation), "templateIndex", "x", "y");
            // No types are given, so the strings arrive unconverted; ink_CreateLocationAtDistance
            // coerces its second to fourth arguments itself.
            RegisterCustomFunction("$CreateLocationAtDistance", CreateCustomFunctionGeneral(ink_CreateLocationAtDistance), "templateIndex", "x", "y", "distance");
            RegisterCustomFunction("$SetTrailerPosition", CreateCustomFunction<int, int>(ink_SetTrailerPosition), "x", "y");
            RegisterCustomFunction("$GetTerrainType", CreateCustomFunction<int, int, object>(ink_GetTerrainType), "x", "y");
            RegisterCustomFunction("$GetLocationTemplateDeck", CreateCustomFunction<int, object>(ink_GetLocationTemplateDeck), "id");
            // A single int type applies to every argument, so ink_RandomHash receives only ints
            // from this form.
            RegisterCustomFunction("$Random", CreateCustomFunctionGeneral(ink_RandomHash, typeof(int)), "x");
            RegisterCustomFunction("$Floor", CreateCustomFunction<float, object>(ink_Floor), "f");

            // ReferenceLibrary receives the names and argument name arrays as snapshots in
            // registration order; later registrations would need another call.
            ReferenceLibrary.Instance().SetCustomFunctionList(customFunctionsNames.ToArray(), customFunctionsArgNames.ToArray());
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a repeated name, which keeps the two lists
        /// from gaining a duplicate entry.
        /// </summary>
        private static void RegisterCustomFunction(string funcName, CustomFunction func, params string[] argNames)
        {
            customFunctionFinder.Add(funcName, func);
            customFunctionsNames.Add(funcName);
            customFunctionsArgNames.Add(argNames);
        }

        /// <summary>
        /// Each returned value is written to OUTPUT_ plus its index. Handlers that return nothing
        /// write no variable, so any earlier OUTPUT_0 value stays in the story. An unknown name
        /// only logs an error.
        /// </summary>
        public static void RunCustomFunction(string funcName, string[] args)
        {
            if (customFunctionFinder.TryGetValue(funcName, out var func))
            {
                var output = func(args);
                if (output != null)
                    for (int i = 0; i < output.Length; i++)
                    {
                        story.variablesState[INKVAR_CUSTOMFUNCTIONOUTPUT + i] = output[i];
                    }
            }
            else
                UnityEngine.Debug.LogError("Unregistered function : " + funcName);
        }

        /// <summary>
        /// The wrappers below coerce args[i] with Toolkit.TryCoerce to each declared type. Extra
        /// arguments are ignored, and fewer than the wrapper's arity make the array index throw.
        /// Action forms yield null and Func forms a one-element result array.
        /// </summary>
        private static CustomFunction CreateCustomFunction(Action baseFunc)
        {
            return new CustomFunction((args) => { baseFunc(); return null; });

        }
        private static CustomFunction CreateCustomFunction<T>(Action<T> baseFunc)
        {
            return new CustomFunction((args) => { baseFunc((T)Toolkit.TryCoerce<T>(args[0])); return null; });
        }
        private static CustomFunction CreateCustomFunction<T1, T2>(Action<T1, T2> baseFunc)
        {
            return new CustomFunction((args) => { baseFunc((T1)Toolkit.TryCoerce<T1>(args[0]), (T2)Toolkit.TryCoerce<T2>(args[1])); return null; });
        }
        private static CustomFunction CreateCustomFunction<T1, T2, T3>(Action<T1, T2, T3> baseFunc)
        {
            return new CustomFunction((args) => { baseFunc((T1)Toolkit.TryCoerce<T1>(args[0]), (T2)Toolkit.TryCoerce<T2>(args[1]), (T3)Toolkit.TryCoerce<T3>(args[2])); return null; });
        }

        private static CustomFunction CreateCustomFunction<TResult>(Func<TResult> baseFunc)
        {
            return new CustomFunction((args) => { return new object[] { baseFunc() }; });
        }
        private static CustomFunction CreateCustomFunction<T1, TResult>(Func<T1, TResult> baseFunc)
        {
            return new CustomFunction((args) => { return new object[] { baseFunc((T1)Toolkit.TryCoerce<T1>(args[0])) }; });
        }
        private static CustomFunction CreateCustomFunction<T1, T2, TResult>(Func<T1, T2, TResult> baseFunc)
        {
            return new CustomFunction((args) => { return new object[] { baseFunc((T1)Toolkit.TryCoerce<T1>(args[0]), (T2)Toolkit.TryCoerce<T2>(args[1])) }; });
        }
        private static CustomFunction CreateCustomFunction<T1, T2, T3, TResult>(Func<T1, T2, T3, TResult> baseFunc)
        {
            return new CustomFunction((args) => { return new object[] { baseFunc((T1)Toolkit.TryCoerce<T1>(args[0]), (T2)Toolkit.TryCoerce<T2>(args[1]), (T3)Toolkit.TryCoerce<T3>(args[2])) }; });
        }

        /// <summary>
        /// The string arguments are coerced to the types given, the last type serving for any
        /// further argument; with no types they are handed over as they are.
        /// </summary>
        private static CustomFunction CreateCustomFunctionGeneral(Func<object[], object> baseFunc, params Type[] argTypes)
        {
            // The handler's single return value is wrapped in a one-element array, so it is always
            // stored as OUTPUT_0.
            return new CustomFunction((args) => { return new object[] { baseFunc(CoerceArguments(args, argTypes)) }; });
        }

        /// <summary>
        /// The "$" form's string arguments, as the types that its function casts them to.
        /// </summary>
        private static object[] CoerceArguments(string[] _args, Type[] _types)
        {
            // A null argument array comes back as null. With no types, the string array itself is
            // returned as the object array.
            if (_args == null || _types.Length == 0)
                return _args;
            object[] values = new object[_args.Length];
            for (int i = 0; i < _args.Length; i++)
            {
                // Indices past the last type reuse it. For types (string, int) and four arguments,
                // index 0 stays a string and indices 1 to 3 become ints.
                Type type = _types[Math.Min(i, _types.Length - 1)];
                // The text is trimmed before building the Path, so spaces around a "$" argument do
                // not end up in it.
                if (type == typeof(Path))
                    values[i] = new Path(_args[i].Trim());
                else if (type == typeof(int))
                    values[i] = Toolkit.TryCoerce<int>(_args[i]);
                else if (type == typeof(float))
                    values[i] = Toolkit.TryCoerce<float>(_args[i]);
                else if (type == typeof(bool))
                    values[i] = Toolkit.TryCoerce<bool>(_args[i]);
                else
                    values[i] = _args[i];
            }
            return values;
        }

        /// <summary>
        /// The first call pushes the current value at once, so the target starts in sync. After
        /// that, every change in the story is coerced to T and forwarded.
        /// </summary>
        private static void SetVariableObserver<T>(string var, InkCallback<T> method)
        {
            method((T)Toolkit.TryCoerce<T>(story.variablesState[var]), true);

            // Each call adds its own observer, so G_CONSISTENCY is observed twice: once for the
            // capsule and once for the storyteller.
            story.ObserveVariable(var, (string varName, object newValue) =>
            {
                method((T)Toolkit.TryCoerce<T>(newValue), true);
            });
        }

        /// <summary>
        /// In relative mode the current value is coerced to float and f is added; for example f = 2
        /// on a stored 10 gives 12.
        /// </summary>
        private static void SetFloatVariable(string var, float f, bool absolute)
        {
            story.variablesState[var] = absolute ? f : f + (float)Toolkit.TryCoerce<float>(story.variablesState[var]);
        }

        /// <summary>
        /// Steps run in order: store the container and deck ids, install observers (each fires once
        /// with the current value), hook the map's time callback, attach location decks, and run
        /// map.Init last, after every template has its deck. It returns 0.
        /// </summary>
        private static object ink_InitializationCallback()
        {
            story.variablesState[INKVAR_INVENTORY] = inventory.id;
            story.variablesState[INKVAR_COMPANIONS] = companions.id;
            story.variablesState[INKVAR_DECK_ENCOUNTERS] = storyteller.Encounters.id;
            story.variablesState[INKVAR_DECK_INTERLUDES] = storyteller.Interludes.id;

            SetVariableObserver<float>(INKVAR_TIMEOFDAY, storyteller.OnTimeOfDayChanged);
            SetVariableObserver<int>(INKVAR_RUNESLEFT, storyteller.OnRunesLeftChange);
            SetVariableObserver<int>(INKVAR_RUNESBAD, storyteller.OnRunesBadChange);
            SetVariableObserver<int>(INKVAR_RUNESGOOD, storyteller.OnRunesGoodChange);
            SetVariableObserver<float>(INKVAR_CARAVANSPEED, map.trailer.SetSpeed);
            SetVariableObserver<float>(INKVAR_CONSISTENCY, capsule.SetConsistency);
            SetVariableObserver<float>(INKVAR_CONSISTENCY, storyteller.OnConsistencyChanged);

            // Passing time is added to TIME_HOUR, and that write reaches
            // storyteller.OnTimeOfDayChanged through the observer above. For example, 1.5 on 8
            // gives 9.5; this code does not wrap at any hour.
            map.onTimeHasPassed = (float a) =>
            {
                story.variablesState[INKVAR_TIMEOFDAY] = a + (float)Toolkit.TryCoerce<float>(story.variablesState[INKVAR_TIMEOFDAY]);
            };

            // Each "locationDecks" entry gets a new ShuffledDeck named by its key, and the story
            // variable of the same name receives the deck id. The story must therefore declare a
            // variable for every key.
            var locationDecks = referenceLibrary.GetReferenceList("locationDecks");
            foreach (var loc in locationDecks)
            {
                ShuffledDeck locationDeck = new ShuffledDeck(loc.key);
                story.variablesState[loc.key] = locationDeck.id;
                ((LocationTemplate)loc.target).SetDeck(locationDeck);
            }

            map.Init();
            return 0;
        }

        /// <summary>
        /// An unknown inventory id returns -1, which the story can tell apart from a count of 0.
        /// </summary>
        private static object ink_GetObjCount(int _inventoryId, string _name)
        {
            var inventory = UniqueObject<DataElement>.FindById<EnumerableDatabase>(_inventoryId);
            if (inventory == null)
                return -1;
            return inventory.GetInstanceCount(_name);
        }

        /// <summary>
        /// Returns -1 for an unknown inventory; otherwise the id of the given numbered instance of
        /// that name.
        /// </summary>
        private static object ink_GetObj(int _inventoryId, string _name, int _number)
        {
            var inventory = UniqueObject<DataElement>.FindById<EnumerableDatabase>(_inventoryId);
            if (inventory == null)
                return -1;
            return inventory.GetInstanceId(_name, _number);
        }

        private static object ink_HasObj(int _inventoryId, int _objId)
        {
            return HasObj(_inventoryId, _objId);
        }

        /// <summary>
        /// An unknown inventory counts as not holding the object.
        /// </summary>
        private static bool HasObj(int _inventoryId, int _objId)
        {
            var inventory = UniqueObject<DataElement>.FindById<EnumerableDatabase>(_inventoryId);
            if (inventory == null)
                return false;
            return inventory.GetData(_objId) != null;
        }

        /// <summary>
        /// An unknown inventory or object is ignored without a message. Adding an object the
        /// inventory already holds throws, and the exception leaves through the Ink call. Only
        /// additions to the player inventory update storyteller.lastGainedItem.
        /// </summary>
        private static void ink_AddObj(int _inventoryId, int _objId)
        {
            var inventory = UniqueObject<DataElement>.FindById<EnumerableDatabase>(_inventoryId);
            if (inventory == null)
                return;
            if (!HasObj(_inventoryId, _objId))
            {
                DataElement data = UniqueObject<DataElement>.FindById<DataElement>(_objId);
                if (data == null)
                    return;
                inventory.AddInstance(data);
                if (inventory == InkBridge.inventory)
                    storyteller.lastGainedItem = _objId;
            }
            else
                throw new Exception("This inventory already has this object.");
        }

        /// <summary>
        /// Returns true only when the object was removed. An unknown inventory, an unknown object
        /// or an object not held each log an error and return false. Only removals from the player
        /// inventory set storyteller.lastLostItem.
        /// </summary>
        private static object ink_RemObj(int _inventoryId, int _objId)
        {
            var inventory = UniqueObject<DataElement>.FindById<EnumerableDatabase>(_inventoryId);
            var data = UniqueObject<DataElement>.FindById<DataElement>(_objId);
            if (inventory == null)
            {
                UnityEngine.Debug.LogError("Location does not exist");
                return false;
            }
            if (data == null)
            {
                UnityEngine.Debug.LogError("Object does not exist");
                return false;
            }
            if (inventory.RemoveInstance(data))
            {
                if (inventory == InkBridge.inventory)
                    storyteller.lastLostItem = _objId;
                return true;
            }
            else
                UnityEngine.Debug.LogError("Object not in this location");
            return false;
        }

        /// <summary>
        /// For an unknown inventory it returns -1 without writing QUERY_COUNT, so that variable
        /// still holds the previous query's count. Otherwise it returns the new query's id and
        /// stores its size.
        /// </summary>
        private static object ink_Query(int _inventoryId, string _request)
        {
            int count = -1;
            var inventory = UniqueObject<DataElement>.FindById<EnumerableDatabase>(_inventoryId);
            if (inventory == null)
                return -1;
            var output = Queries.NewQuery(inventory, _request, out count);
            story.variablesState[INKVAR_QUERY_COUNT] = count;
            return output;
        }

        /// <summary>
        /// A negative id, such as the -1 from a failed ink_Query, returns -1 and leaves QUERY_COUNT
        /// unchanged.
        /// </summary>
        private static object ink_CombineQueries(int _queryA, int _queryB)
        {
            var output = -1;
            if (_queryA < 0 || _queryB < 0)
                return -1;
            output = Queries.CombineQueries(_queryA, _queryB, out var count);
            story.variablesState[INKVAR_QUERY_COUNT] = count;
            return output;
        }

        /// <summary>
        /// Same guard and count handling as ink_CombineQueries, using Queries.SubtractQueries.
        /// </summary>
        private static object ink_SubtractQueries(int _queryA, int _queryB)
        {
            var output = -1;
            if (_queryA < 0 || _queryB < 0)
                return -1;
            output = Queries.SubtractQueries(_queryA, _queryB, out var count);
            story.variablesState[INKVAR_QUERY_COUNT] = count;
            return output;
        }

        /// <summary>
        /// Unlike the builders, this returns the count directly and does not touch QUERY_COUNT.
        /// </summary>
        private static object ink_QueryCount(int _queryId)
        {
            return Queries.GetQueryCount(_queryId);
        }

        private static object ink_QueryElement(int _queryId, int _number)
        {
            return Queries.GetQueryElement(_queryId, _number);
        }

        private static object ink_GetValue(int _objId, string _path)
        {
            return AttributeDatabase.GetAttributeValueFromPath(_objId, _path);
        }

        private static void ink_SetValue(int _objId, string _path, object _value)
        {
            AttributeDatabase.SetAttributeValueFromPath(_objId, _path, _value);
        }

        /// <summary>
        /// The value is overwritten when the path resolves; otherwise the attribute is added, so
        /// this works for new and existing paths alike.
        /// </summary>
        private static void ink_SetSpecialValue(int _objId, string _path, object _value)
        {
            if (AttributeDatabase.TryGetAttributeValueFromPath(_objId, _path, out object output))
                AttributeDatabase.SetAttributeValueFromPath(_objId, _path, _value);
            else
                AttributeDatabase.AddAttributeValueFromPath(_objId, _path, _value);

        }

        /// <summary>
        /// An unresolved path yields false, which a story cannot tell apart from a stored false.
        /// </summary>
        private static object ink_GetSpecialValue(int _objId, string _path)
        {
            if (AttributeDatabase.TryGetAttributeValueFromPath(_objId, _path, out object output))
                return output;
            return false;
        }

        /// <summary>
        /// Float attributes accept an int or float change and store a float sum: 1.5 plus 2 gives
        /// 3.5. Int attributes change only with an int change: 3 plus 2 gives 5. Other
        /// combinations, such as an int attribute with a float change, leave the value unchanged.
        /// </summary>
        private static void ink_IncrementValue(int _objId, string _path, object _value)
        {
            object input = AttributeDatabase.GetAttributeValueFromPath(_objId, _path);
            if (input is float)
            {
                float change;
                if (_value is float)
                    change = (float)_value;
                else if (_value is int)
                    change = (int)_value;
                else return;
                AttributeDatabase.SetAttributeValueFromPath(_objId, _path, change + (float)input);
            }
            if (input is int && _value is int)
                AttributeDatabase.SetAttributeValueFromPath(_objId, _path, (int)_value + (int)input);
        }

        /// <summary>
        /// Returns the new instance id, or -1 when the template cannot be instantiated.
        /// </summary>
        private static object ink_NewObject(string _templateId)
        {
            var instance = referenceLibrary.InstantiateTemplate(_templateId);
            if (instance != null)
                return instance.id;
            else
                return -1;
        }

        /// <summary>
        /// The instance is registered under the alias with the temp flag before its id is returned;
        /// a failed instantiation returns -1 and registers nothing.
        /// </summary>
        private static object ink_NewCharacter(string _alias, string _templateId, bool _temp)
        {
            var instance = referenceLibrary.InstantiateTemplate(_templateId);
            if (instance != null)
            {
                characterAliases.AddCharacter(_alias, (instance as Character), _temp);
                return instance.id;
            }
            else
                return -1;
        }

        private static void ink_UseCharacter(string _alias, int _id)
        {
            characterAliases.UseCharacter(_alias, _id);
        }

        /// <summary>
        /// The alias lookup result is used directly, so the alias must already be registered.
        /// </summary>
        private static object ink_GetCharacterInventory(string _alias)
        {
            return characterAliases.GetCharacter(_alias).GetInventory().id;
        }

        /// <summary>
        /// The graphics are cleared along with the alias table.
        /// </summary>
        private static void ink_PurgeAliases()
        {
            characterAliases.Purge();
            CharacterGraphic.ClearAllCharacters();
        }

        /// <summary>
        /// Draws from the deck with this id and records the quest and entry point for later
        /// NewEntryPoint calls. LAST_EVENT_ID and LAST_EVENT_DURATION are set to -1 when nothing
        /// usable was drawn. The return value is the quest's path, or null.
        /// </summary>
        private static object ink_DrawEvent(int _deckId)
        {
            Deck d = UniqueObject<Deck>.FindById(_deckId);
            var drawnQuest = d.DrawQuest(out lastDrawnEntryPoint);
            lastDrawnQuest = drawnQuest;
            if (lastDrawnEntryPoint != null)
            {
                story.variablesState[INKVAR_ENTRYPOINT_ID] = lastDrawnEntryPoint.id;
                story.variablesState[INKVAR_LAST_EVENT_DURATION] = lastDrawnQuest != null ? lastDrawnQuest.duration : -1;
            }
            else
            {
                story.variablesState[INKVAR_ENTRYPOINT_ID] = -1;
                story.variablesState[INKVAR_LAST_EVENT_DURATION] = -1;
            }
            if (drawnQuest != null)
            {

                return drawnQuest.path;
            }
            else
            {
                story.variablesState[INKVAR_LAST_EVENT_DURATION] = -1;
                return null;
            }
        }

        /// <summary>
        /// The entry point is removed from the deck that holds it; an unknown id or one without a
        /// container only logs an error.
        /// </summary>
        private static void ink_DiscardEvent(int _id)
        {
            EntryPoint e = UniqueObject<EntryPoint>.FindById(_id);
            if (e != null && e.Container != null)
            {
                e.Container.RemEntryPoint(e);
            }
            else
                UnityEngine.Debug.LogError("COULD NOT DISCARD EVENT " + _id + " !!! (Not found)");
        }

        /// <summary>
        /// The new deck enters its parent as a Token entry point carrying the weight, so drawing
        /// the parent can select it. oneTime arrives as an int, and any positive value counts as
        /// true. The new deck's id is returned.
        /// </summary>
        private static object ink_NewWeightedDeck(object[] args)
        {
            string _name = (string)args[0];
            int _parentDeckId = (int)args[1];
            int _weight = (int)args[2];
            bool _oneTime = (int)args[3] > 0;
            Deck d = UniqueObject<Deck>.FindById(_parentDeckId);
            Deck newDeck = new WeightedDeck(_name);
            Token t = new Token(newDeck, 0, _weight, 0, 0, -1, -1, 0f, _oneTime);
            d.AddEntryPoint(t);
            return newDeck.id;
        }

        /// <summary>
        /// Same as ink_NewWeightedDeck, except it builds a ShuffledDeck and reads oneTime as a
        /// bool, so the argument must already be one.
        /// </summary>
        private static object ink_NewShuffledDeck(object[] args)
        {
            string _name = (string)args[0];
            int _parentDeckId = (int)args[1];
            int _weight = (int)args[2];
            bool _oneTime = (bool)args[3];
            Deck d = UniqueObject<Deck>.FindById(_parentDeckId);
            Deck newDeck = new ShuffledDeck(_name);
            Token t = new Token(newDeck, 0, _weight, 0, 0, -1, -1, 0f, _oneTime);
            d.AddEntryPoint(t);
            return newDeck.id;
        }

        private static object ink_NewTicket(object[] args)
        {
            return NewEntryPoint(args, false);
        }

        private static object ink_NewToken(object[] args)
        {
            return NewEntryPoint(args, true);
        }

        /// <summary>
        /// The layout is: 0 path, 1 priority or weight, 2 and 3 cooldown range, 4 and 5 the "Obs"
        /// range, 6 target deck id, 7 duration as int or float. Tickets pass true and tokens false
        /// as the fifth deck argument. It always returns true.
        /// </summary>
        private static object NewEntryPoint(object[] parameters, bool isToken)
        {
            Path _path = (Path)parameters[0];
            int _minCd = (int)parameters[2];
            int _maxCd = (int)parameters[3];
            int _minObs = (int)parameters[4];
            int _maxObs = (int)parameters[5];
            int _deckId = (int)parameters[6];
            float _duration;
            if (parameters[7] is int)
                _duration = (int)parameters[7];
            else
                _duration = (float)Toolkit.TryCoerce<float>(parameters[7]);
            Quest q = new Quest(_path, 1f);
            q.duration = _duration;

            //SET SOURCE IF 
            if (lastDrawnQuest != null)
            {
                if (lastDrawnQuest.SourceQuest != null)
                    q.SetSourceQuest(lastDrawnQuest.SourceQuest);
                else
                    q.SetSourceQuest(lastDrawnQuest);
            }

            if (!isToken)
            {
                int _prio = (int)parameters[1];
                UniqueObject<Deck>.FindById(_deckId).AddNewTicket(q, _prio, _minCd, _maxCd, true, _minObs, _maxObs);
            }
            else
            {
                // Weight may arrive as an int from Ink or as a float from the "$" form, so both
                // are widened to float.
                float _w;
                if (parameters[1] is int)
                    _w = (int)parameters[1];
                else
                    _w = (float)parameters[1];
                UniqueObject<Deck>.FindById(_deckId).AddNewToken(q, _w, _minCd, _maxCd, false, _minObs, _maxObs);
            }
            return true;
        }

        /// <summary>
        /// The template is looked up by key in the "locationDecks" finder and the result of
        /// map.CreateLocation is returned as is.
        /// </summary>
        private static object ink_CreateLocation(string templateIndex, int x, int y)
        {
            LocationTemplate tpl = referenceLibrary.GetReferenceFinder("locationDecks")[templateIndex] as LocationTemplate;
            return map.CreateLocation(tpl, x, y);
        }

        /// <summary>
        /// Arguments 1 to 3 are coerced here, so the raw Ink values from ext_ and the plain strings
        /// from the "$" form both work. The chosen position is truncated to ints for LOCATION_X and
        /// LOCATION_Y; for example, -2.7 becomes -2.
        /// </summary>
        private static object ink_CreateLocationAtDistance(object[] args)
        {

            string templateIndex = (string)args[0];
            int _attempts = (int)Toolkit.TryCoerce<int>(args[1]);
            int _conseq = (int)Toolkit.TryCoerce<int>(args[2]);
            float _dist = (float)(Toolkit.TryCoerce<float>(args[3]));
            Vector2 output;
            LocationTemplate tpl = referenceLibrary.GetReferenceFinder("locationDecks")[templateIndex] as LocationTemplate;
            var newlocId = map.CreateLocationAtDistance(tpl, _attempts, _conseq, _dist, out output);
            story.variablesState[INKVAR_LOCATION_X] = (int)output.x;
            story.variablesState[INKVAR_LOCATION_Y] = (int)output.y;
            return newlocId;
        }

        /// <summary>
        /// The signed angle from the +x axis is converted to degrees and shifted into 0 to 360, so
        /// -90 becomes 270. The distance to the trailer goes to LOCATION_DISTANCE. An unknown
        /// location sets both results to -1.
        /// </summary>
        private static object ink_GetLocationDirection(int id)
        {
            LocationGraphic l = LocationGraphic.GetLocationGraphic(id);
            if (l != null)
            {
                var dir = map.GetLocationDirection(l);
                float angle = Toolkit.SignedAngle(Vector2.right, dir) * Mathf.Rad2Deg;
                angle = (angle + 360) % 360;

                story.variablesState[INKVAR_LOCATION_DISTANCE] = (l.mapPosition - map.trailer.mapPosition).magnitude;
                return angle;
            }
            else
            {
                story.variablesState[INKVAR_LOCATION_DISTANCE] = -1f;
                return -1.0f;
            }
        }

        /// <summary>
        /// Returns the id of the deck the location was created from, or -1 when no graphic has that
        /// id.
        /// </summary>
        private static object ink_GetLocationTemplateDeck(int id)
        {
            LocationGraphic l = LocationGraphic.GetLocationGraphic(id);
            if (l != null)
            {
                return l.GetOriginalDeckId();
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Tests run in order and the first match wins: water above 0.5 gives 1, above 0.05 gives
        /// 2, then mountains above 0.2 give 3, and forest above 0.1 gives 4. For example, water 0.6
        /// with mountains 0.9 still gives 1.
        /// </summary>
        private static object ink_GetTerrainType(int _x, int _y)
        {
            map.GetPositionInfo(new Vector2(_x, _y), out var info);
            if (info.water > 0.5f)
                return 1;
            else if (info.water > 0.05f)
                return 2;
            else if (info.mountains > 0.2f)
                return 3;
            else if (info.forest > 0.1f)
                return 4;
            else return 5;
        }

        private static void ink_SetTrailerPosition(int _x, int _y)
        {
            map.trailer.mapPosition = new Vector2(_x, _y);
            // The old target is dropped and the trailer arrives where it stands, so the map
            // refreshed at once matches the new trailer position.
            map.trailer.ResetTarget();
            // The trailer is also marked as not stopped before the map update.
            map.trailer.stopped = false;
            map.UpdateMap();
        }

        private static object ink_RandomHash(object[] args)
        {
            // With no arguments the hash is seeded from inkRandomIterator, which each call advances,
            // so repeated calls return new values. With arguments the result is a deterministic
            // hash of them.
            if (args.Length == 0)
                return Toolkit.xxHashRandom.Value(inkRandomIterator++);
            // Float arguments are truncated to int, so 3.9 hashes the same as 3. The "$" form
            // already delivers ints.
            int[] numbers = new int[args.Length];
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] is int)
                    numbers[i] = (int)args[i];
                else
                    numbers[i] = (int)((float)args[i]);
            }

            return Toolkit.xxHashRandom.Value(numbers);
        }

        /// <summary>
        /// Rounds toward negative infinity, so -1.5 gives -2 and 1.5 gives 1; the result is an int.
        /// </summary>
        private static object ink_Floor(float f)
        {
            return Mathf.FloorToInt(f);
        }
        
    }
}
