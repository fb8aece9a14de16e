// Host's stand-in for the Unity scene "LoadingScreen": the canvas LoadingScreen drives (background,
// hint, progress bar, loading/tap/waiting texts) and the full-screen tap whose persistent listener
// calls LoadingScreen.Play, built as the scene file would hold them.
using UnityEngine;
using UnityEngine.UI;
using static SceneKit;

public static class LoadingScreenScene
{
    public static void Build()
    {
        GameObject canvas = Ui("Canvas", null);
        canvas.AddComponent<Canvas>();
        // On the canvas itself: when the match starts, LoadingScreen destroys its own object.
        LoadingScreen screen = canvas.AddComponent<LoadingScreen>();
        Transform t = canvas.transform;
        Set(screen, "_backgroundImage", Img("Background", t));
        Btn("TapToPlay", t, null, screen, "Play");
        Set(screen, "_hitText", Label("Hint", t));
        Set(screen, "_loadingSlider", Sld("Progress", t));
        Set(screen, "_progressImage", Img("ProgressFill", t));
        Set(screen, "_loadingText", Label("Loading", t));
        Set(screen, "_tapText", Label("TapText", t, "TAP TO PLAY"));
        Set(screen, "_waitingText", Label("WaitingText", t, "WAITING FOR THE OTHER PLAYER"));
        Set(screen, "_loadingTextDotsTime", 0.3f);
        Set(screen, "_progressColors", new Gradient());
        Set(screen, "_database", Resources.Load<GameDatabase>("GameDatabase"));
    }
}
