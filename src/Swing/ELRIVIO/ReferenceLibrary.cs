/*
 * Keeps named references to templates, backgrounds, generic asset lists and custom function
 * signatures in one asset reached through a static instance. The Set and Add methods fill
 * serialized lists of key–target pairs; BuildFinders then copies those lists into dictionaries
 * that the lookups read, so lookups see only what existed at the last BuildFinders call.
 * InstantiateTemplate turns an item or character template into a data element with its attribute
 * table and, for characters, a starting inventory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Swing.ELRIVIO
{
    [CreateAssetMenu(fileName = "Template References", menuName = "ELRIVIO/Singleton/Template references", order = 4)]
    public class ReferenceLibrary : ScriptableObject
    {
        [SerializeField] [ReadOnly] private TemplateReferenceList templateReferences = new TemplateReferenceList();

        /// <summary>
        /// These dictionaries are not serialized; after loading they stay empty until BuildFinders
        /// runs.
        /// </summary>
        private Dictionary<string, InstantiableTemplate> templateFinder =
            new Dictionary<string, InstantiableTemplate>();

        private Dictionary<string, ScriptableObject> backgroundFinder = new Dictionary<string, ScriptableObject>();
        private Dictionary<string, GenericReferenceList> listFinder = new Dictionary<string, GenericReferenceList>();

        [SerializeField] [ReadOnly] private GenericReferenceList backgroundReferences;
        [SerializeField] [ReadOnly] private List<GenericReferenceList> genericReferenceLists;

        [SerializeField] [ReadOnly] private List<FunctionReference> customFunctionReferences =
            new List<FunctionReference>();

        public AttributeSet itemAttributeSet;
        public AttributeSet characterAttributeSet;

        /// <summary>
        /// Set by OnEnable and SetInstance; whichever ran last is what Instance returns.
        /// </summary>
        static ReferenceLibrary instance;

        static Converter<FunctionReference, string> ls;
        static Converter<FunctionReference, string[]> lt;

        public static ReferenceLibrary Instance()
        {
            return instance;
        }

        public static void SetInstance(ReferenceLibrary _instance)
        {
            instance = _instance;
        }

        void OnEnable()
        {
            instance = this;
        }

        /// <summary>
        /// Empties the template list and the generic lists with their dictionaries; background
        /// references and custom functions are left as they are.
        /// </summary>
        public void Clear()
        {
            templateReferences.list.Clear();
            templateFinder.Clear();
            genericReferenceLists.Clear();
            listFinder.Clear();
        }

        #region Templates

        /// <summary>
        /// Appends rather than replaces; _references must have at least as many entries as
        /// _objects, and a key repeated across calls makes BuildFinders throw.
        /// </summary>
        public void AddTemplateReferences(InstantiableTemplate[] _objects, string[] _references)
        {
            for (int i = 0; i < _objects.Length; i++)
            {
                TemplateReference newReference = new TemplateReference(_references[i], _objects[i]);
                templateReferences.list.Add(newReference);
            }
        }

        /// <summary>
        /// An unknown name logs an error in GetReference and yields null, which the overload below
        /// passes through as null.
        /// </summary>
        public DataElement InstantiateTemplate(string _name)
        {
            InstantiableTemplate iTemplate = GetReference(_name);
            return InstantiateTemplate(iTemplate);
        }

        /// <summary>
        /// Item and character templates each get a new attribute table from their attribute set,
        /// filled by the template, with "template" set to the prefixed id, e.g. template Sword
        /// gives itm_Sword. Characters first build an inventory by instantiating each start item
        /// through this same method. Any other template type, or null, returns null.
        /// </summary>
        public DataElement InstantiateTemplate(InstantiableTemplate _template)
        {
            if (_template is ItemTemplate)
            {
                AttributeTable attributes = new AttributeTable("attributes", itemAttributeSet);
                _template.FillAttributes(attributes);
                attributes.EditAttribute("template", "itm_" + _template.name);
                return new Item("itm_" + _template.name, attributes, _template as ItemTemplate);
            }
            else
            {
                if (_template is CharacterTemplate)
                {
                    AttributeTable attributes = new AttributeTable("attributes", characterAttributeSet);
                    EnumerableDatabase inventory = new EnumerableDatabase("inventory", null);
                    foreach (ItemTemplate itm in (_template as CharacterTemplate).inventoryAtStart)
                    {
                        inventory.AddInstance(InstantiateTemplate(itm));
                    }

                    _template.FillAttributes(attributes);
                    attributes.EditAttribute("template", "chr_" + _template.name);
                    return new Character("chr_" + _template.name, attributes, inventory, _template as CharacterTemplate, false);
                }
            }

            return null;
        }

        private InstantiableTemplate GetReference(string _name)
        {
            if (templateFinder.TryGetValue(_name, out _))
                return templateFinder[_name];
            Debug.LogError(string.Format("ERROR : Template {0} does not exist !", _name));
            return null;
        }

        #endregion

        #region Backgrounds

        public void SetBackgroundReferences(ScriptableObject[] _objects)
        {
            // Replaces the whole list; backgroundFinder changes only at the next BuildFinders.
            backgroundReferences.list.Clear();
            for (int i = 0; i < _objects.Length; i++)
            {
                // Example: an asset named "Old Forest" gets the key bgd_old_forest.
                string key = "bgd_" + _objects[i].name.ToLower().Replace(' ', '_');
                GenericReference newReference = new GenericReference(key, _objects[i]);
                backgroundReferences.list.Add(newReference);
            }
        }

        public Background GetBackground(string _key)
        {
            // Returns null both when the key is missing and when its asset is not a Background.
            if (backgroundFinder.TryGetValue(_key, out ScriptableObject asset))
                return asset as Background;

            Debug.Log("nope");
            return null;
        }

        #endregion

        #region Generic

        public void SetReferenceList<T>(string _name, T[] _objects, Converter<T, string> _namingFunction)
            where T : ScriptableObject
        {
            // A list with the same name is reused and emptied, so names stay unique in
            // genericReferenceLists; a newly added list is not visible to GetReferenceList until
            // BuildFinders registers it.
            GenericReferenceList list = genericReferenceLists.Find(l => l.name == _name);
            if (list != null)
            {
                list.list.Clear();
                list.finder.Clear();
            }
            else
            {
                list = new GenericReferenceList();
                list.name = _name;
                genericReferenceLists.Add(list);
            }

            for (int i = 0; i < _objects.Length; i++)
            {
                // Keys carry no prefix: a naming result of "Iron Sword" becomes iron_sword; two
                // objects that map to the same key make BuildFinders throw.
                string key = _namingFunction(_objects[i]).ToLower().Replace(' ', '_');
                GenericReference newReference = new GenericReference(key, _objects[i]);
                list.list.Add(newReference);
            }
        }

        /// <summary>
        /// Replaces all function entries; _funcArgNames is read in step with _funcNames and must be
        /// at least as long.
        /// </summary>
        public void SetCustomFunctionList(string[] _funcNames, string[][] _funcArgNames)
        {
            customFunctionReferences.Clear();
            for (int i = 0; i < _funcNames.Length; i++)
            {
                customFunctionReferences.Add(new FunctionReference(_funcNames[i], _funcArgNames[i]));
            }
        }

        /// <summary>
        /// Both getters keep list order, so index i of the names matches index i of the argument
        /// names.
        /// </summary>
        public string[] GetFuncNames()
        {
            return customFunctionReferences.ConvertAll<string>(a => a.name).ToArray();
        }

        public string[][] GetFuncArgNames()
        {
            return customFunctionReferences.ConvertAll<string[]>(a => a.argNames).ToArray();
        }


        /// <summary>
        /// Throws when no list with this name was registered by the last BuildFinders call.
        /// </summary>
        public List<GenericReference> GetReferenceList(string _name)
        {
            if (listFinder.TryGetValue(_name, out GenericReferenceList list))
            {
                return list.list;
            }

            throw new Exception("No reference list with name " + _name);
        }

        public Dictionary<string, ScriptableObject> GetReferenceFinder(string _name)
        {
            if (listFinder.TryGetValue(_name, out GenericReferenceList list))
            {
                return list.finder;
            }

            throw new Exception("No reference finder with name " + _name);
        }

        #endregion

        /// <summary>
        /// Must run after the Set and Add methods and before any lookup; it rebuilds every
        /// dictionary from the serialized lists.
        /// </summary>
        public void BuildFinders()
        {
            BuildFinder<InstantiableTemplate, TemplateReference>(templateFinder, templateReferences.list);
            BuildFinder<ScriptableObject, GenericReference>(backgroundFinder, backgroundReferences.list);

            listFinder.Clear();
            foreach (GenericReferenceList liste in genericReferenceLists)
            {
                BuildFinder(liste.finder, liste.list);
                // Dictionary.Add throws if two lists share a name.
                listFinder.Add(liste.name, liste);
            }
        }

        void BuildFinder<T, U>(Dictionary<string, T> finder, List<U> list)
            where T : ScriptableObject where U : Reference<T>
        {
            // Clears first, then adds each key; a duplicate key throws ArgumentException partway
            // through, leaving the dictionary partly filled.
            finder.Clear();
            foreach (Reference<T> reference in list)
            {
                finder.Add(reference.key, reference.target);
            }
        }

        /// <summary>
        /// Serializable key–target pair; the subclasses only fix the target type so their lists can
        /// be serialized.
        /// </summary>
        [Serializable]
        public abstract class Reference<T> where T : ScriptableObject
        {
            public string key;
            public T target;

            public Reference(string _key, T _target)
            {
                key = _key;
                target = _target;
            }
        }

        [Serializable]
        class TemplateReference : Reference<InstantiableTemplate>
        {
            public TemplateReference(string _key, InstantiableTemplate _target) : base(_key, _target)
            {
            }
        }

        [Serializable]
        public class GenericReference : Reference<ScriptableObject>
        {
            public GenericReference(string _key, ScriptableObject _target) : base(_key, _target)
            {
            }
        }

        [Serializable]
        class TemplateReferenceList
        {
            public List<TemplateReference> list = new List<TemplateReference>();
        }

        /// <summary>
        /// Holds only a custom function's name and its argument names.
        /// </summary>
        [Serializable]
        class FunctionReference
        {
            [ReadOnly] public string name;
            [ReadOnly] public string[] argNames;

            public FunctionReference(string _name, string[] _argNames)
            {
                name = _name;
                argNames = _argNames;
            }
        }

        /// <summary>
        /// Named list of references; finder is filled from list by BuildFinders and is not part of
        /// what Unity serializes.
        /// </summary>
        [Serializable]
        class GenericReferenceList
        {
            public string name;
            public List<GenericReference> list = new List<GenericReference>();
            public Dictionary<string, ScriptableObject> finder = new Dictionary<string, ScriptableObject>();
        }
    }

}
