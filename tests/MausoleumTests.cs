/*
 * Tests the copies of mausoleums the mod places on world maps for its supers. OpenMap opens a map,
 * runs a frame and returns its mausoleum entities sorted by name, which puts the copy ahead of the
 * stock one; Enter activates one as the accept button does, reads the start card's title and
 * confirms. Through these the tests check the copy's placement, the harder level it opens, the
 * unlock it gives, the chalice lock, the player's draw order back on the map and the baked super
 * cup art.
 */
using System.Collections;
using System.Linq;
using System.Reflection;
using CupheadArsenal;
using UnityEngine;
using Xunit;

public class MausoleumTests
{
    /// <summary>
    /// The value Start resets ModMausoleums.Pending and Playing to, and the one a test sets Playing
    /// back to after a copy.
    /// </summary>
    const Super None = (Super)int.MaxValue;

    static MapLevelMausoleumEntity[] OpenMap(Scenes map)
    {
        GameHost.OpenMap(map);
        Engine.Step();
        // Ordered by name so the copy, whose name starts with Arsenal_, is at index 0 and the
        // stock mausoleum at index 1.
        return Object.FindObjectsOfType<MapLevelMausoleumEntity>().OrderBy(m => m.name).ToArray();
    }

    // Activates the mausoleum's node as the accept button does, returns the card's title, enters.
    static string Enter(MapLevelMausoleumEntity m)
    {
        m.GetComponentInChildren<MapLevelLoader>().Activate();
        string title = MapBasicStartUI.Current.title.text;
        MapBasicStartUI.Current.Confirm();
        // The frame moves from the card into the level.
        Engine.Step();
        return title;
    }

    static void Start()
    {
        Host.Start();
        ModMausoleums.Pending = ModMausoleums.Playing = None;
    }

    [Fact]
    public void ModMausoleumFromTheMapToTheUnlock()
    {
        Start();
        var m = OpenMap(Scenes.scene_map_world_1);
        Assert.Equal("Arsenal_Mausoleum_quake", m[0].name);
        Assert.Equal("Mausoleum IV", Enter(m[0]));
        var level = (MausoleumLevel)Level.Current;
        Assert.Equal(Level.Mode.Hard, level.mode);
        Assert.Equal(ArsenalIds.Quake, level.LevelSuper);
        Assert.Equal(new[] { false, false }, level.BlockChaliceCharm);
        var p = level.Properties.states[0];
        // The copy plays Hard with its speed raised by 15 %: 300 × 1.15 = 345.
        Assert.Equal(300f * 1.15f, p.regularGhost.speed, 3);
        Assert.Equal(0.88f, p.circleGhost.spawnDelay, 3);
        Assert.Equal(new[] { "0.704,0.704,0.704", "0.88,0.88" }, p.regularGhost.delayString);
        Engine.RunSeconds(15);
        Assert.True(level.Won);
        Assert.True(PlayerData.Data.IsUnlocked(PlayerId.PlayerOne, ArsenalIds.Quake));
        // Dialogue key 14 is written after a stock mausoleum is won but not after the copy.
        Assert.DoesNotContain(Dialoguer.Writes, w => w.Key == 14);

        // Back on the map: the copy tells of the super, and the player at the hidden spot is behind.
        OpenMap(Scenes.scene_map_world_1);
        Assert.Equal(new[] { MapEventNotification.Type.Super }, MapEventNotification.Current.Shown);
        // At the hidden spot the player is drawn at order 100 on every sprite.
        Assert.All(Map.Current.players[0].GetComponentsInChildren<SpriteRenderer>(), r => Assert.Equal(100, r.sortingOrder));
    }

    [Fact]
    public void CopyOnWorldsOneToThreeOnly()
    {
        Start();
        foreach (var spot in ModMausoleums.Spots)
        {
            var m = OpenMap(spot.map);
            // Each of these maps holds the stock mausoleum and one copy.
            Assert.Equal(2, m.Length);
            Assert.Equal(spot.super, m[0].SuperUnlock);
            Assert.Equal(spot.root, (Vector2)m[0].transform.position);
            Assert.Equal(!spot.hidden, m[0].GetComponent<SpriteRenderer>().enabled);
            Assert.Equal(!spot.hidden, m[0].animator.enabled);
            // The copy's edge collider is turned off.
            Assert.False(m[0].GetComponent<EdgeCollider2D>().enabled);
            Assert.Equal(spot.reach, m[0].GetComponentInChildren<MapLevelLoader>().interactionDistance);
        }
        GameHost.OpenMap(Scenes.scene_map_world_4);
        // A copy made by hand on world 4 with Super.None is the one mausoleum found after a frame.
        MapLevelMausoleumEntity.Create(Map.Current.transform, Vector2.zero, 1, Super.None);
        Engine.Step();
        Assert.Single(Object.FindObjectsOfType<MapLevelMausoleumEntity>());
    }

    [Fact]
    public void ConditionHoldsOnlyForTheSuperPlayed()
    {
        Start();
        var m = OpenMap(Scenes.scene_map_world_1);
        // The condition check is private, so it is called through reflection.
        MethodInfo validate = typeof(MapLevelMausoleumEntity).GetMethod("ValidateCondition", BindingFlags.NonPublic | BindingFlags.Instance);
        bool Holds(MapLevelMausoleumEntity e) => (bool)validate.Invoke(e, null);
        ModMausoleums.Playing = ArsenalIds.Quake;
        Assert.False(Holds(m[0])); // not yet unlocked
        PlayerData.Data.Gift(PlayerId.PlayerOne, ArsenalIds.Quake);
        PlayerData.Data.Gift(PlayerId.PlayerOne, m[1].SuperUnlock);
        // With Playing on the mod super, the copy's condition holds and the stock one's does not;
        // with Playing back on the reset value it is the other way round.
        Assert.True(Holds(m[0]));
        Assert.False(Holds(m[1]));
        ModMausoleums.Playing = None;
        Assert.False(Holds(m[0]));
        Assert.True(Holds(m[1]));
    }

    [Fact]
    public void StockMausoleumAfterACopyStaysStock()
    {
        Start();
        var m = OpenMap(Scenes.scene_map_world_1);
        // The copy's card is opened and closed first, so the stock entry below must not take
        // anything from it.
        m[0].GetComponentInChildren<MapLevelLoader>().Activate();
        MapBasicStartUI.Current.Close();
        Assert.Equal("Mausoleum I", Enter(m[1]));
        var level = (MausoleumLevel)Level.Current;
        Assert.Equal(Level.Mode.Normal, level.mode);
        // Stock values stay: Normal mode and the stock ghost speed of 250.
        Assert.Equal(250f, level.Properties.states[0].regularGhost.speed);
        Assert.Equal(m[1].SuperUnlock, level.LevelSuper);
        Engine.RunSeconds(15);
        Assert.Contains(Dialoguer.Writes, w => w.Key == 14);
        // Back at the stock mausoleum, away from the hidden spot: the player stays in front.
        OpenMap(Scenes.scene_map_world_1);
        Assert.DoesNotContain(Map.Current.players[0].GetComponentsInChildren<SpriteRenderer>(), r => r.sortingOrder == 100);
    }

    [Fact]
    public void ChaliceLockFollowsTheModSuper()
    {
        Start();
        // Both supers are given before entering.
        PlayerData.Data.Gift(PlayerId.PlayerOne, MausoleumLevel.StockSuper(Scenes.scene_map_world_1));
        PlayerData.Data.Gift(PlayerId.PlayerOne, ArsenalIds.Summon);
        foreach (bool locked in new[] { false, true })
        {
            // World 1's copy, then world 3's.
            Enter(OpenMap(locked ? Scenes.scene_map_world_3 : Scenes.scene_map_world_1)[0]);
            var level = (MausoleumLevel)Level.Current;
            Assert.Equal(new[] { locked, locked }, level.BlockChaliceCharm);
            // The help sign shows, and the urn gets no NoGlow trigger, only while the chalice
            // charm is free.
            Assert.Equal(!locked, level.transform.Find("HelpSign").gameObject.activeSelf);
            Assert.Equal(locked, level.transform.Find("Urn").GetComponent<Animator>().Triggers.Contains("NoGlow"));
        }
        // Back at the world 3 copy, which is no hidden spot: the player stays in front.
        OpenMap(Scenes.scene_map_world_3);
        Assert.DoesNotContain(Map.Current.players[0].GetComponentsInChildren<SpriteRenderer>(), r => r.sortingOrder == 100);
    }

    [Fact]
    public void SuperCupIsBakedOnceWithTheModNumeral()
    {
        Start();
        ((IDictionary)typeof(SuperCup).GetField("built", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
        OpenMap(Scenes.scene_map_world_1);
        Sprite art = Art.Frame("super_cup_iv");
        // A red pixel is painted at (3, 3) of the source art; it turns up at the same place in the
        // baked frame, showing the art is copied from its rect's corner.
        art.texture.SetPixel((int)art.textureRect.x + 3, (int)art.textureRect.y + 3, Color.red);
        ModMausoleums.Playing = ArsenalIds.Quake;
        var n = MapEventNotification.Current;
        n.ShowEvent(MapEventNotification.Type.Super);
        Engine.Step();
        GameObject cup = n.panel.transform.Find("Arsenal_SuperCup").gameObject;
        Assert.True(cup.activeSelf);
        Sprite[] frames = cup.GetComponent<AnimatedUISprite>().Sprites;
        Color32[] px = frames[0].texture.GetPixels32();
        // Pixels are read row by row, so index 25 × w + 19 is column 19 of row 25.
        int w = MetaArt.CupWidth;
        Assert.Equal(MetaArt.Gold, MetaArt.SuperCupStrip(0)[0].texture.GetPixels32()[25 * w + 19]);
        // The stock cup has gold at that pixel; the baked cup has grey there, with ivory at column
        // 5 of the same row.
        Assert.Equal(new Color32(191, 191, 191, 255), px[25 * w + 19]);
        Assert.Equal(MetaArt.Ivory, px[25 * w + 5]);
        Assert.Equal(new Color32(255, 0, 0, 255), px[3 * w + 3]);

        Engine.RunSeconds(3.5f);
        n.ShowEvent(MapEventNotification.Type.Coin);
        // A coin event hides the cup, and a super event shows it again.
        Assert.False(cup.activeSelf);
        Engine.RunSeconds(3.5f);
        n.ShowEvent(MapEventNotification.Type.Super);
        Assert.True(cup.activeSelf);
        // The same frames are reused and the build is logged once, so the cup is baked only once.
        Assert.Same(frames, cup.GetComponent<AnimatedUISprite>().Sprites);
        Assert.Single(Host.Log, l => l.Contains("super cup IV built"));
    }
}
