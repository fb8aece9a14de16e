/*
 * Tests the settings panel, flag picker and team colour. Each change goes through a UI control.
 * The save, the audio mixer and a relaunched game must then show the same values. Hex builds
 * colours from RRGGBB or RRGGBBAA strings. AssertColor compares a colour with an RRGGBB string and
 * requires it to be opaque. MixerValue reads a decibel level back from the mixer.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class SettingsTests
{
    private static float MixerValue(string name)
    {
        // GetFloat returns false for a parameter it cannot read, which fails here with the
        // parameter's name.
        Assert.True(MainMenu.Instance.Setup.Mixer.GetFloat(name, out float value), "mixer parameter " + name + " not set");
        return value;
    }

    private static Color32 Hex(string rgba)
    {
        // Each component is two hex digits; alpha is 255 when only six digits are given, so FF0000
        // gives (255, 0, 0, 255).
        byte At(int i) => System.Convert.ToByte(rgba.Substring(i, 2), 16);
        return new Color32(At(0), At(2), At(4), rgba.Length > 6 ? At(6) : (byte)255);
    }

    private static void AssertColor(string rgb, Color actual)
    {
        // Converting to Color32 turns the channels into bytes so the hex comparison is exact.
        Color32 c = actual;
        Assert.Equal(rgb, c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2"));
        Assert.True(actual.a >= 1, "opaque");
    }

    private static void Click(string name, int index)
    {
        PointerInput.Click(SceneKit.FindAll(name)[index]);
        // Half a second lets the click's effects settle before the checks.
        EngineLoop.Run(0.5f);
    }

    [Fact]
    public void SettingsFlagAndTeamColourAreKeptOnRelaunchAndColourThePlayersArmy()
    {
        string save = TestGame.Launch();
        Click("FlagTemplate(Clone)", 2);
        Assert.Equal("2", TestGame.Saved(save, "Flag"));
        AssertColor("1EA03C", SaveManager.Instance.Data.TeamColor);
        TestGame.Click("SettingsButton");
        SceneKit.Find("MusicSlider").GetComponent<Slider>().value = 0.5f;
        SceneKit.Find("ZoomGridToggle").GetComponent<Toggle>().isOn = false;
        EngineLoop.Run(0.5f);
        Assert.Equal("50", TestGame.Text("SettingsPanel/MusicValue"));
        Assert.Equal("0.5", TestGame.Saved(save, "Music"));
        // The mixer runs linearly from -50 dB at slider 0 to 0 dB at 1, so 0.5 gives -25.
        Assert.Equal(-25f, MixerValue("Music"));

        // Relaunching on the same save must restore the mixer level, the slider and the zoom
        // toggle before anything changes.
        TestGame.Launch(save);
        Assert.Equal("FlagGreen", SceneKit.Find("TopBar/CurrentFlag").GetComponent<Image>().sprite.name);
        AssertColor("1EA03C", SceneKit.Find("TopBar/TeamColor").GetComponent<Image>().color);
        Assert.Equal(-25f, MixerValue("Music"));
        TestGame.Click("SettingsButton");
        Assert.Equal(0.5f, SceneKit.Find("MusicSlider").GetComponent<Slider>().value);
        Assert.False(SceneKit.Find("ZoomGridToggle").GetComponent<Toggle>().isOn);
        TestGame.Click("SettingsPanel/HomeButton");
        TestGame.Click("MainPanel/PlayButton");
        Click("LevelButton(Clone)", 0);
        // With the zoom-grid toggle off, the formation grid opens in ZoomOutMode.
        Assert.True(SceneKit.Find("FormationPanel/Grid").GetComponent<Animator>().GetBool("ZoomOutMode"), "the grid stays zoomed out");

        TestGame.Click("TopBar/CurrentFlag");
        // A 50-unit drag on the hue strip must land on #00FFFF, read from the only GUI label
        // drawn.
        PointerInput.Drag(SceneKit.Find("HuePicker/Hue"), Vector2.zero, new Vector2(50, 0));
        EngineLoop.Run(0.1f);
        Assert.Equal("#00FFFF", GUI.Labels.Single());
        // Picks the fifth colour block, expected to give 0000FF.
        Click("ColorBlock(Clone)", 4);
        AssertColor("0000FF", SaveManager.Instance.Data.TeamColor);

        TestGame.Launch(save);
        AssertColor("0000FF", SceneKit.Find("TopBar/TeamColor").GetComponent<Image>().color);
        TestGame.Click("MainPanel/PlayButton");
        Click("LevelButton(Clone)", 0);
        Click("UnitButton(Clone)", 0);
        TestGame.Click("Grid/Slot0");
        TestGame.Click("StartButton", 6f);
        TestGame.Click("TapToPlay", 1f);
        // The colour picked in the menu reaches the battle as the player's colour.
        AssertColor("0000FF", Manager.Instance.PlayerColor);
    }

    [Theory]
    [InlineData("MusicSlider", "MusicValue", "Music", "Music", 0f, -50f, "0")]
    [InlineData("MusicSlider", "MusicValue", "Music", "Music", 0.5f, -25f, "50")]
    [InlineData("SfxSlider", "SfxValue", "SFX", "Sfx", 1f, 0f, "100")]
    [InlineData("SfxSlider", "SfxValue", "SFX", "Sfx", 0.25f, -37.5f, "25")]
    public void VolumeSlidersSetTheMixerFromMinus50To0DbAndLabelsFrom0To100(string slider, string label, string parameter, string tag, float volume, float db, string shown)
    {
        string save = TestGame.Launch();
        TestGame.Click("SettingsButton");
        SceneKit.Find(slider).GetComponent<Slider>().value = volume;
        Assert.Equal(db, MixerValue(parameter));
        Assert.Equal(shown, TestGame.Text(label));
        // The raw slider value is saved in invariant format, so it is parsed back the same way.
        Assert.Equal(volume, float.Parse(TestGame.Saved(save, tag), System.Globalization.CultureInfo.InvariantCulture));
    }

    [Fact]
    public void EffectsTestSoundRestsBetweenSliderChanges()
    {
        TestGame.Launch();
        TestGame.Click("SettingsButton", 1.5f);
        Slider sfx = SceneKit.Find("SfxSlider").GetComponent<Slider>();
        AudioSource test = SceneKit.Find("SaveManager/SfxTest").GetComponent<AudioSource>();
        // The first change plays the test sound at once; a change 0.2 s later falls inside the
        // rest time, and one after a further second plays again.
        sfx.value = 0.3f;
        Assert.True(test.isPlaying);
        EngineLoop.Run(0.2f);
        sfx.value = 0.4f;
        Assert.False(test.isPlaying, "a change within the rest time plays nothing");
        EngineLoop.Run(1f);
        sfx.value = 0.5f;
        Assert.True(test.isPlaying);
    }

    // A 4x2 flag texture, left half one colour and right half another; the sprite may be a part of
    // it, as in an atlas.
    [Theory]
    [InlineData("FF0000", "0000FF", 0, 4, "7F007F")]
    [InlineData("FFFFFF", "000000", 0, 4, "7F7F7F")]
    [InlineData("FF0000", "0000FF", 2, 2, "0000FF")]
    [InlineData("00FF0000", "00FF0000", 0, 4, "00FF00")]
    public void PickedFlagGivesTheOpaqueAverageOfItsOwnPixels(string left, string right, int x, int width, string expected)
    {
        TestGame.Launch();
        var texture = new Texture2D(4, 2);
        Color[] pixels = new Color[8];
        // i % 4 is the column, so columns 0–1 take left and columns 2–3 take right in both rows.
        for (int i = 0; i < pixels.Length; i++) { pixels[i] = Hex(i % 4 < 2 ? left : right); }
        texture.SetPixels(pixels);
        // Flag 1's sprite covers columns x to x + width - 1: all four average red and blue to
        // 7F007F, x 2 width 2 sees only blue, and fully transparent green still gives opaque
        // 00FF00.
        MainMenu.Instance.Database.Flags[1] = Sprite.Create(texture, new Rect(x, 0, width, 2), Vector2.zero);
        Click("FlagTemplate(Clone)", 1);
        AssertColor(expected, SaveManager.Instance.Data.TeamColor);
        AssertColor(expected, SceneKit.Find("TopBar/TeamColor").GetComponent<Image>().color);
    }
}
