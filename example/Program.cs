// The start: does Unity's part for AppInit with the stand-ins' host hooks. It boots the local
// packages, prints the loading bar as it grows, then taps Button in the Main scene.
using System;
using UnityEngine;
using UnityEngine.EventSystems;

static class Program
{
    static int Main()
    {
        ExampleGame.WritePackages(Application.streamingAssetsPath);
        ExampleGame.Start(DebugPackage.LocalPKG);
        float width = -1;
        bool started = Engine.RunUntil(() =>
        {
            AppInit app = UnityEngine.Object.FindObjectOfType<AppInit>();
            if (app != null && app.LoadingBar.rectTransform.sizeDelta.x != width)
            {
                width = app.LoadingBar.rectTransform.sizeDelta.x;
                Console.WriteLine("loading bar width: " + width);
            }
            return ExampleGame.MainStarted();
        }, 20);
        if (!started)
        {
            Console.WriteLine("Main has not started within 20 seconds");
            return 1;
        }
        Vector2 button = GameObject.Find("Button").transform.position;
        EventSystem.Press(button);
        Engine.Frame();
        EventSystem.Release(button);
        Engine.Frame();
        return 0;
    }
}
