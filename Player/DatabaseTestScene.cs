using Swing.ELRIVIO;
using UnityEngine;
using static Player.SceneKit;

namespace Player
{
    /// <summary>
    /// The DatabaseTest scene: one DatabaseTest component with its item templates (two of them
    /// wooden) and the item attribute set; on Start it logs how many items are wooden.
    /// </summary>
    public static class DatabaseTestScene
    {
        public static DatabaseTest Build()
        {
            GameObject root = SceneRoot("DatabaseTest", out Canvas _);

            DatabaseTest test = Node("Database", root.transform).AddComponent<DatabaseTest>();
            test.itemAttributeSet = GameScene.ItemAttributeSet();
            test.startItems = new[]
            {
                GameScene.Item("chair", 4, t => t.wooden = new boolValue(true)),
                GameScene.Item("spoon", 1, t => { t.wooden = new boolValue(true); t.kitchen_tool = new boolValue(true); }),
                GameScene.Item("knife", 3, t => { t.metallic = new boolValue(true); t.sharp = new boolValue(true); }),
                GameScene.Item("apple", 1, t => t.edible = new floatValue(5))
            };
            root.SetActive(true);
            return test;
        }
    }
}
