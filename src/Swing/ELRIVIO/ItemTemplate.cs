/*
 * Defines two asset templates that copy their typed value fields into an AttributeTable.
 * ItemTemplate holds an item's sprite, three optional hue-shift slots and a long list of named
 * properties, and FillAttributes writes each property under a string key. LocationTemplate holds
 * prefabs with matching weights, min/max pairs and spread settings. It writes only its naming
 * fields to the table, picks a prefab for a map cell, clears a square of cells around a spawn when
 * destruct is set, and carries a runtime Deck through SetDeck and GetDeck.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Swing.ELRIVIO
{
    /// <summary>
    /// Item asset. Only the value fields below reach the attribute table; the sprite and hue
    /// settings are not written there.
    /// </summary>
    [CreateAssetMenu(fileName = "ItemTemplate", menuName = "ELRIVIO/Templates/ItemTemplate", order = 4)]
    public class ItemTemplate : InstantiableTemplate
    {
        [Header("Specific fields")]
        public Sprite sprite;

        /// <summary>
        /// Three independent hue-shift slots, each an enable flag followed by a select colour and a
        /// target colour. FillAttributes writes none of them.
        /// </summary>
        public bool enableShift1;
        public Color selectHue;
        public Color targetHue;

        public bool enableShift2;
        public Color selectHue2;
        public Color targetHue2;

        public bool enableShift3;
        public Color selectHue3;
        public Color targetHue3;

        //////////////// ITEMS ATTRIBUTES (be careful to names)
        [Tooltip("spoken name of the item")]
        public stringValue label = new stringValue("ItemName");
        [Tooltip("would complete the sentence (this is ...)")]
        public stringValue description = new stringValue("description");

        /// <summary>
        /// Defaults to the same text as label, but the two are written under separate keys.
        /// </summary>
        [Tooltip("actual hidden name (unused ftm)")]
        public stringValue label_true = new stringValue("ItemName");
        /// <summary>
        /// price is the only numeric value field with a non-zero default, 10. Every bool field here
        /// starts false.
        /// </summary>
        [Tooltip("false if can't be sold (typically axe:5)")]
        public floatValue price = new floatValue(10);
        [Tooltip("in kg")]
        public floatValue weight = new floatValue(0);
        [Tooltip("-1 to 1 (i.e. use in grooming contest)")]
        public floatValue attractiveness = new floatValue(0);
        [Tooltip("true if burnable, procudes n heat (typically, axe:10)")]
        public floatValue burn = new floatValue(0);
        [Tooltip("true if edible (even for alive animals) high value for high nutriments (typically, banana:10)")]
        public floatValue edible = new floatValue(0);
        [Tooltip("-1 to 1 (from ink to flour)")]
        public floatValue brightness = new floatValue(0);
        [Tooltip("from -1 to 1 (i.e. used in cooking)")]
        public floatValue smell = new floatValue(0);
        [Tooltip("open similar locks (i.e 000 or 010 or 110 etc)")]
        public stringValue key_shape = new stringValue("(noshape)");
        [Tooltip("true for battle weapons (axe, sword,...) but not poison")]
        public boolValue weapon = new boolValue(false);

        [Tooltip("can be used to cut things")]
        public boolValue sharp = new boolValue(false);
        [Tooltip("true if liquid, false if contains liquid among other things (i.e water_coat:true)")]
        public boolValue liquid = new boolValue(false);
        [Tooltip("has magic properties (wand, potion, etc)")]
        public boolValue magic = new boolValue(false);
        [Tooltip("true for other living animals but not humans (i.e. could be used to carry the cart, steak=false, feather=false)")]
        public boolValue fauna = new boolValue(false);
        [Tooltip("vegetal with very few modifications (i.e. true for myrrh, false for incense)")]
        public boolValue flora = new boolValue(false);
        [Tooltip("can cure (if eaten ftm, false for toothbrush or syringe, true for toothpaste)")]
        public boolValue medicine = new boolValue(false);
        [Tooltip("true if you can repair the cart with it (i.e. screwdriver:true, magic_wand:false)")]
        public boolValue mechanic_tool = new boolValue(false);
        [Tooltip("true if alcohol, drug etc")]
        public boolValue addictive = new boolValue(false);
        [Tooltip("made of wood (among other things, i.e. axe, not paper)")]
        public boolValue wooden = new boolValue(false);
        [Tooltip("made of metal (among other things)")]
        public boolValue metallic = new boolValue(false);
        [Tooltip("true if contains alcohol")]
        public boolValue alcoholic = new boolValue(false);
        [Tooltip("true if made by human (or aliens or anything like that... i.e. axe)")]
        public boolValue human_made = new boolValue(false);
        [Tooltip("poison, causes death (when eaten ftm)")]
        public boolValue toxic = new boolValue(false);
        [Tooltip("true if producing hallucinations (ftm when eaten)")]
        public boolValue hallucinogen = new boolValue(false);
        [Tooltip("can be used to dig (i.e. shovel)")]
        public boolValue digging = new boolValue(false);
        [Tooltip("true if needs electricity to work (i.e. computer)")]
        public boolValue electric_powered = new boolValue(false);
        [Tooltip("true if producing electricity (i.e. battery)")]
        public boolValue electric_produce = new boolValue(false);
        [Tooltip("can be attracted by magnets (i.e. axe, not all metals)")]
        public boolValue ferromagnetic = new boolValue(false);
        [Tooltip("can attract ferromagnetic items")]
        public boolValue magnet = new boolValue(false);
        [Tooltip("true if wearable (pants, glasses, wand)")]
        public boolValue cloths = new boolValue(false);
        [Tooltip("is a powder (i.e. floor, shell powder, etc)")]
        public boolValue powder = new boolValue(false);
        [Tooltip("police will not like you if you have it (i.e. shell_powder, but not all drugs)")]
        public boolValue illegal = new boolValue(false);
        [Tooltip("true if human (even dead or partial)")]
        public boolValue human = new boolValue(false);
        [Tooltip("true for humans and fauna, not plants")]
        public boolValue alive = new boolValue(false);
        [Tooltip("made of any kind of solid dirt material (among other things)")]
        public boolValue ceramic = new boolValue(false);
        [Tooltip("anything that can be used as a tool for cooking (oven, tureen, fork, etc but not the food itself)")]
        public boolValue kitchen_tool = new boolValue(false);
        /// <summary>
        /// Items left at the default write 0 for speed to the table.
        /// </summary>
        [Tooltip("for animals : max speed in km/h")]
        public floatValue speed = new floatValue(0);
        /// <summary>
        /// LocationTemplate also declares this field and writes it under the same key.
        /// </summary>
        [Tooltip("original template name")]
        public stringValue template = new stringValue("TemplateName");
        /// <summary>
        /// Stored as a float even though the tooltip lists only -1, 0 and 1. Nothing here rounds or
        /// limits it.
        /// </summary>
        [Tooltip("0 = no charge, -1 = anion, 1 = cation")]
        public floatValue electric_charge = new floatValue(0);
        [Tooltip("if checked, the player would not randomly get that item (i.e baby hybrid fester)")]
        public boolValue specific = new boolValue(false);
        [Tooltip("0 = support (canvas, paper), 1 = graphical tool (pen, ink), 2 = finished piece of work (masterpiece)")]
        public intValue art_material = new intValue(0);
        [Tooltip("true if we can put something liquid in it (i.e. true for bucket, tureen, cup, syringe)")]
        public boolValue liquid_container = new boolValue(false);
        [Tooltip("true for viola, udu, etc")]
        public boolValue music_instrument = new boolValue(false);
        [Tooltip("true if producing fire (i.e. box of matches)")]
        public boolValue fire_produce = new boolValue(false);
        /// <summary>
        /// Four grammar strings with defaults a, a, the and this, written to the table like every
        /// other field.
        /// </summary>
        [Tooltip("grammar")]
        public stringValue grammar_aArticle = new stringValue("a");
        [Tooltip("grammar")]
        public stringValue grammar_standardArticle = new stringValue("a");
        [Tooltip("grammar")]
        public stringValue grammar_theArticle = new stringValue("the");
        [Tooltip("grammar")]
        public stringValue grammar_thisArticle = new stringValue("this");
        [Tooltip("can be used to climb (i.e. rope)")]
        public boolValue climbing = new boolValue(false);
        /// <summary>
        /// Pushes every value field into the table in declaration order, each under a key spelled
        /// exactly like the field. The keys are string literals, so renaming a field leaves its key
        /// unchanged. A new field reaches the table only once a matching line is added here. Each
        /// call passes the result of the wrapper's GetValue.
        /// </summary>
        public override void FillAttributes(AttributeTable _table)
        {
            _table.EditAttribute("label", label.GetValue());
            _table.EditAttribute("description", description.GetValue());
            _table.EditAttribute("label_true", label_true.GetValue());
            _table.EditAttribute("price", price.GetValue());
            _table.EditAttribute("weight", weight.GetValue());
            _table.EditAttribute("attractiveness", attractiveness.GetValue());
            _table.EditAttribute("burn", burn.GetValue());
            _table.EditAttribute("edible", edible.GetValue());
            _table.EditAttribute("brightness", brightness.GetValue());
            _table.EditAttribute("smell", smell.GetValue());
            _table.EditAttribute("key_shape", key_shape.GetValue());
            _table.EditAttribute("weapon", weapon.GetValue());
            _table.EditAttribute("sharp", sharp.GetValue());
            _table.EditAttribute("liquid", liquid.GetValue());
            _table.EditAttribute("magic", magic.GetValue());
            _table.EditAttribute("fauna", fauna.GetValue());
            _table.EditAttribute("flora", flora.GetValue());
            _table.EditAttribute("medicine", medicine.GetValue());
            _table.EditAttribute("mechanic_tool", mechanic_tool.GetValue());
            _table.EditAttribute("addictive", addictive.GetValue());
            _table.EditAttribute("wooden", wooden.GetValue());
            _table.EditAttribute("metallic", metallic.GetValue());
            _table.EditAttribute("alcoholic", alcoholic.GetValue());
            _table.EditAttribute("human_made", human_made.GetValue());
            _table.EditAttribute("toxic", toxic.GetValue());
            _table.EditAttribute("hallucinogen", hallucinogen.GetValue());
            _table.EditAttribute("digging", digging.GetValue());
            _table.EditAttribute("electric_powered", electric_powered.GetValue());
            _table.EditAttribute("electric_produce", electric_produce.GetValue());
            _table.EditAttribute("ferromagnetic", ferromagnetic.GetValue());
            _table.EditAttribute("magnet", magnet.GetValue());
            _table.EditAttribute("cloths", cloths.GetValue());
            _table.EditAttribute("powder", powder.GetValue());
            _table.EditAttribute("illegal", illegal.GetValue());
            _table.EditAttribute("human", human.GetValue());
            _table.EditAttribute("alive", alive.GetValue());
            _table.EditAttribute("ceramic", ceramic.GetValue());
            _table.EditAttribute("kitchen_tool", kitchen_tool.GetValue());
            _table.EditAttribute("speed", speed.GetValue());
            _table.EditAttribute("template", template.GetValue());
            _table.EditAttribute("electric_charge", electric_charge.GetValue());
            _table.EditAttribute("specific", specific.GetValue());
            _table.EditAttribute("art_material", art_material.GetValue());
            _table.EditAttribute("liquid_container", liquid_container.GetValue());
            _table.EditAttribute("music_instrument", music_instrument.GetValue());
            _table.EditAttribute("fire_produce", fire_produce.GetValue());
            _table.EditAttribute("grammar_aArticle", grammar_aArticle.GetValue());
            _table.EditAttribute("grammar_standardArticle", grammar_standardArticle.GetValue());
            _table.EditAttribute("grammar_theArticle", grammar_theArticle.GetValue());
            _table.EditAttribute("grammar_thisArticle", grammar_thisArticle.GetValue());
            _table.EditAttribute("climbing", climbing.GetValue());
        }
    }

    /// <summary>
    /// Location asset that mixes serialized settings with a runtime Deck reference set from
    /// outside.
    /// </summary>
    [Serializable]
    [CreateAssetMenu(fileName = "NewLocationTemplate", menuName = "ELRIVIO/Templates/Location Template", order = 5)]
    public class LocationTemplate : InstantiableTemplate
    {
        /// <summary>
        /// A single float, separate from the weights list that GetPrefab uses to choose among
        /// prefabs.
        /// </summary>
        public float weight;
        public GameObject iconPrefab;
        /// <summary>
        /// GetPrefab reads prefabs and weights in step: the index drawn from weights is used
        /// directly on prefabs, so both lists must keep the same order.
        /// </summary>
        public GameObject[] prefabs;
        public List<float> weights;

        /// <summary>
        /// Private and without SerializeField, so Unity does not save it with the asset. It stays
        /// null until SetDeck is called.
        /// </summary>
        private Deck deck;
        public float minWater, maxWater;
        public float minForest, maxForest;
        public float minMountains, maxMountains;

        public bool moving;
        public float movingSpeed;

        //Items attributes needed
        [Tooltip("spoken name of the item")]
        public stringValue label = new stringValue("ItemName");
        [Tooltip("actual hidden name (unused ftm)")]
        public stringValue label_true = new stringValue("ItemName");
        [Tooltip("original template name")]
        public stringValue template = new stringValue("TemplateName");

        //////////////////
        //Whether this location should spread out to empty map instances
        public float separationDistance = 1; 
        public int emptySpread = 4;
        /// <summary>
        /// Gates SpawnConsequences; when false, that method does nothing.
        /// </summary>
        public bool destruct = false;
        /// <summary>
        /// Radius in cells around the spawn cell: 4 clears a 9 by 9 square.
        /// </summary>
        public int destructionSpread = 4;
        public bool autoCreateDeck = true;
        public bool persistentPick = true;
        public bool appearAtRange = true;
        public float activeRange = 10f;
        public bool destroyOnVisit = false;
        ////////////////

        //NEEDED EDITOR ATTRIBUTES
        public LocationTemplate() : base() { }

        /// <summary>
        /// Writes only the three naming fields, under the same keys ItemTemplate uses for them.
        /// </summary>
        public override void FillAttributes(AttributeTable _table)
        {
            _table.EditAttribute("label", label.GetValue());
            _table.EditAttribute("label_true", label_true.GetValue());
            _table.EditAttribute("template", template.GetValue());
        }

        /// <summary>
        /// Picks one prefab for cell (x, y). The coordinates go to WeightedRandomId together with
        /// the weights, and the returned id indexes prefabs directly, so it must fall inside
        /// prefabs' range.
        /// </summary>
        public GameObject GetPrefab(int x, int y)
        {
            return prefabs[Toolkit.WeightedRandomId(weights, new int[] { x, y })];
        }

        /// <summary>
        /// Applies procedural modifications to the map 
        /// </summary>
        public void SpawnConsequences(Map _map, int _x, int _y) {
            // Kills each cell of the square from (_x - spread, _y - spread) to (_x + spread, _y +
            // spread), centre included: with destructionSpread 4, that is 81 KillMapCell calls.
            // Offsets are not checked against the map here, so near an edge some coordinates can
            // be negative.
            if (destruct) {
                for (int i = -destructionSpread; i <= destructionSpread; i++) {
                    for (int j = -destructionSpread; j <= destructionSpread; j++)
                    {
                        _map.KillMapCell(_x + i, _y + j);
                    }
                }
            }
        }
        /// <summary>
        /// Overwrites any previous deck; passing null clears it.
        /// </summary>
        public void SetDeck(Deck d) {
            deck = d;
        }

        public Deck GetDeck()
        {
            return deck;
        }
    }
}
