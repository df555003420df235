/*
 * Exercises the game's touch and UI layer against a simulated engine: pointer presses, drags and
 * releases are fed through the EventSystem and checked against what listeners, Lua callbacks,
 * canvas helpers and scroll views report. Most tests build a root canvas first, add square UI
 * nodes or collider cubes, then drive gestures with Swipe and advance time with Frames. Callbacks
 * append to a string log, and each assertion compares that log or a resulting position with the
 * expected sequence. Lua-side tests share one table t, which Lua returns with an empty log and
 * which the chunk fills with functions.
 */
using System.Collections.Generic;
using SLua;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// WorldTest resets the engine before every test, so each fact builds its own canvas, camera and
/// objects from scratch.
/// </summary>
public class UITests : WorldTest
{
    // The game's root canvas (1080x1920 design) and an EventSystem; the screen is 1080x1920.
    static Transform Root()
    {
        new GameObject("EventSystem").AddComponent<EventSystem>();
        var go = new GameObject("UICanvas") { layer = 5 };
        go.AddComponent<Canvas>();
        go.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1080, 1920);
        go.AddComponent<GraphicRaycaster>();
        return go.transform;
    }

    /// <summary>
    /// Builds a square UI node whose anchored position is measured from the parent's centre under
    /// the default anchors. Under a root canvas that matches the 1080x1920 screen, (0, 500) lands
    /// at screen (540, 1460). SetParent with false keeps the local values just set. Each extra
    /// component type is added in the order it is given.
    /// </summary>
    static RectTransform Node(string name, Transform parent, float x, float y, float size, params System.Type[] types)
    {
        var go = new GameObject(name);
        var rt = (RectTransform)go.AddComponent(typeof(RectTransform));
        rt.SetParent(parent, false);
        rt.anchoredPosition = new Vector2(x, y);
        rt.sizeDelta = new Vector2(size, size);
        foreach (var t in types)
            go.AddComponent(t);
        return rt;
    }

    /// <summary>
    /// Sets up the root canvas, a default camera and a D3EventLauncher bound to that camera, then
    /// runs one frame so they are live before any input arrives.
    /// </summary>
    static Camera Stage()
    {
        Root();
        var cam = new GameObject("cam").AddComponent<Camera>();
        new GameObject("launcher").AddComponent<D3EventLauncher>().eventCamera = cam;
        Frames(1);
        return cam;
    }

    /// <summary>
    /// A cube of side 2 with a box collider standing at height 0, so 3D taps can hit it.
    /// </summary>
    static GameObject Cube(string name, float x, float z)
    {
        var go = new GameObject(name);
        go.transform.position = new Vector3(x, 0, z);
        go.transform.localScale = new Vector3(2, 2, 2);
        go.AddComponent<BoxCollider>();
        return go;
    }

    /// <summary>
    /// Presses at (x, y) and moves in frames equal steps, running one frame after each. For
    /// example, Swipe(540, 960, 5, 0, 2) drags to 542.5 and then 545. No frame runs after the
    /// release. With frames 0 no drag happens, and the release still lands at the offset point.
    /// </summary>
    static void Swipe(float x, float y, float dx, float dy, int frames)
    {
        var from = new Vector2(x, y);
        EventSystem.Press(from);
        for (int i = 1; i <= frames; i++)
        {
            EventSystem.Drag(from + new Vector2(dx, dy) * i / frames);
            Frames(1);
        }
        EventSystem.Release(from + new Vector2(dx, dy));
    }

    /// <summary>
    /// Runs the chunk with a table t that starts with an empty log, and returns that table so tests
    /// can read the functions and log the chunk stored on it.
    /// </summary>
    static LuaTable Lua(string code)
    {
        LuaMgr.Instance().Init(null, null);
        return (LuaTable)LuaSvr.mainState.doString("local t = {log = ''} " + code + " return t");
    }

    [Fact]
    public void UIEventListenerReportsTouchesAndDropsClicksAfterDrags()
    {
        var btn = Node("btn", Root(), 0, 0, 200, typeof(Image)).gameObject;
        var l = UIEventListener.Get(btn);
        string log = "";
        // Builds a callback that appends its key and the object's name to the shared log.
        System.Action<GameObject> f(string k) { return g => log += k + g.name + " "; }
        l.onDown = f("down:");
        l.onUp = f("up:");
        l.onClick = f("click:");
        l.onDrag = f("drag:");
        // A 5-pixel drag over two frames gives two drag calls, and the click still fires because
        // ignoreClickIfDrag is off.
        Swipe(540, 960, 5, 0, 2);
        Assert.Equal("down:btn drag:btn drag:btn up:btn click:btn ", log);

        log = "";
        l.ignoreClickIfDrag = true;
        // With ignoreClickIfDrag set, a release 12 pixels away still clicks but one 13 pixels away
        // does not, so the cutoff lies between those offsets.
        Swipe(540, 960, 12, 0, 0);
        Swipe(540, 960, 0, 13, 0);
        Assert.Equal("down:btn up:btn click:btn down:btn up:btn ", log);

        log = "";
        l.compatibleScrollParent = true;
        EventSystem.Press(new Vector2(540, 960));
        EventSystem.Release(new Vector2(540, 960));
        // With compatibleScrollParent, click is reported at release and up is held back until the
        // next frame, as the next assertion shows.
        Assert.Equal("down:btn click:btn ", log);
        Frames(1);
        Assert.Equal("down:btn click:btn up:btn ", log);

        log = "";
        EventSystem.Press(new Vector2(540, 960));
        // Calling ResetDrag mid-press leaves only the down logged: the drag, up and click that
        // follow are all dropped.
        l.ResetDrag();
        EventSystem.Drag(new Vector2(560, 960));
        Frames(1);
        EventSystem.Release(new Vector2(560, 960));
        Frames(1);
        Assert.Equal("down:btn ", log);
    }

    [Fact]
    public void LuaTouchRoutesUiAnd3DTouchesTypingAndScrollingToLua()
    {
        Stage();
        var root = GameObject.Find("UICanvas").transform;
        // Nodes at y 500, 0 and -500 sit at screen y 1460, 960 and 460. The cube ahead of the
        // camera is hit by the tap at the screen centre.
        var ui = Node("ui", root, 0, 500, 100, typeof(Image)).gameObject;
        var input = Node("input", root, 0, 0, 100, typeof(InputField)).gameObject;
        var scroll = Node("scroll", root, 0, -500, 100, typeof(Image), typeof(ScrollRect));
        scroll.GetComponent<ScrollRect>().content = Node("content", scroll, 0, 0, 200);
        var cube = Cube("cube", 0, 10);
        LuaTable t = Lua(@"
            local function f(k) return function(self, v) self.go = v; self.log = self.log .. k .. ' ' end end
            function t.reg(ui, d3, input, scroll)
                LuaTouch.RegClickEvent(ui, f'old', t)
                LuaTouch.RegClickEvent(ui, f'click', t)
                LuaTouch.RegDownEvent(ui, f'down', t)
                LuaTouch.RegUpEvent(ui, f'up', t)
                LuaTouch.RegDragEvent(ui, f'drag', t)
                LuaTouch.RegClickEvent(d3, f'd3click', t)
                LuaTouch.RegInputChangedEvent(input, function(self, s) self.log = self.log .. s .. ' ' end, t)
                LuaTouch.RegInputChangedEvent(ui, f'never', t)
                LuaTouch.RegScrollChangeEvent(scroll, function(self, p) self.log = self.log .. p.x .. ' ' end, t)
                LuaTouch.RegClickEvent(nil, f'never', t)
            end
            function t.clear(ui) LuaTouch.RegDownEvent(ui, nil, t) end");
        ((LuaFunction)t["reg"]).call(ui, cube, input, scroll.gameObject);
        // Each handler stores the object it fired for in t.go, which shows whether a tap reached
        // the UI node or the cube.
        Swipe(540, 1460, 4, 0, 1);
        Assert.Same(ui, t["go"]);
        Swipe(540, 960, 0, 0, 1);
        Assert.Same(cube, t["go"]);
        input.GetComponent<InputField>().text = "hi";
        Swipe(540, 460, -25, 0, 1);
        ((LuaFunction)t["clear"]).call(ui);
        Swipe(540, 1460, 0, 0, 0);
        // The expected log holds no 'old', so a second click registration replaces the first. The
        // two 'never' registrations, on a node without an input field and on nil, add nothing. The
        // 0.75 is the x of the scroll position after the 25-pixel drag. The last swipe logs no
        // down because clear removed that handler.
        Assert.Equal("down drag up click d3click hi 0.75 up click ", t["log"]);
        // None of the registrations above, the nil ones included, may log an error.
        Assert.Empty(Debug.errors);
    }

    [Fact]
    public void D3EventLauncherCastsTapsToTheNearest3DListener()
    {
        Camera cam = Stage();
        var cube = Cube("cube", -1.5f, 10);
        // Taps are aimed at the cube's projected screen point, so the test does not depend on the
        // camera's projection numbers.
        Vector2 at = cam.WorldToScreenPoint(cube.transform.position);
        var listener = D3EventListener.Get(cube);
        string log = "";
        System.Action<GameObject> f(string k) { return g => log += k + g.name + " "; }
        listener.onDown = f("down:");
        listener.onDrag = f("drag:");
        listener.onUp = f("up:");
        listener.onClick = f("click:");
        Swipe(at.x, at.y, 5, 0, 1);
        Assert.Equal("down:cube drag:cube up:cube click:cube ", log);
        Assert.Same(cam, listener.eventCamera);

        log = "";
        // The wall sits on the same line of sight but nearer the camera and has no listener, so
        // the tap stops on it and the cube logs nothing.
        var wall = Cube("wall", -1.5f, 5);
        Swipe(at.x, at.y, 0, 0, 0);
        Object.Destroy(wall);
        Frames(1);
        Assert.Equal("", log);

        var accepter = Node("accepter", GameObject.Find("UICanvas").transform, 0, 700, 100, typeof(Image)).gameObject;
        // Once an accepter is set, a 3D tap only goes through when it lands on that UI object: the
        // first tap misses it and logs nothing. Moving the cube up to y 3.6 puts it behind the
        // accepter's screen point (540, 1660).
        Object.FindObjectOfType<D3EventLauncher>().SetEventAccepter(accepter);
        Swipe(at.x, at.y, 0, 0, 0);
        Assert.Equal("", log);
        cube.transform.position = new Vector3(0, 3.6f, 10);
        Swipe(540, 1660, 0, 0, 0);
        Assert.Equal("down:cube up:cube click:cube ", log);

        log = "";
        cube.transform.position = new Vector3(-1.5f, 0, 10);
        Object.FindObjectOfType<D3EventLauncher>().SetEventAccepter(UICanvas.lowestEventLayer);
        // With the screen flipped, the tap at the horizontally mirrored x must still reach the
        // cube.
        LuaMono.SetScreenFlip(true);
        Swipe(1080 - at.x, at.y, 0, 0, 0);
        LuaMono.SetScreenFlip(false);
        Assert.Equal("down:cube up:cube click:cube ", log);

        Assert.Null(D3EventListener.Get(new GameObject("empty")));
        // Get on an object with no collider returns null, and that is the single error logged in
        // this test.
        Assert.Single(Debug.errors);
    }

    [Fact]
    public void LuaMonoCallsLuaThroughTheLifeOfItsObject()
    {
        LuaTable t = Lua(@"for _, k in ipairs{'start', 'enable', 'disable', 'update', 'destroy'} do
            t[k] = function(self) self.log = self.log .. k .. ' ' end
        end");
        var go = new GameObject("mono");
        LuaMono.RegStartEvent(go, (LuaFunction)t["start"], t);
        LuaMono.RegEnableEvent(go, (LuaFunction)t["enable"], t);
        LuaMono.RegDisableEvent(go, (LuaFunction)t["disable"], t);
        LuaMono.RegUpdateEvent(go, (LuaFunction)t["update"], t);
        LuaMono.RegDestroyEvent(go, (LuaFunction)t["destroy"], t);
        LuaMono.RegStartEvent(null, (LuaFunction)t["start"], t);
        // Two frames yield start then two updates. Enable is not logged because the object was
        // already active when the handler was registered, and the start registration on null adds
        // nothing.
        Frames(2);
        // Passing null unregisters update, so the later frame adds no update entry.
        LuaMono.RegUpdateEvent(go, null, t);
        go.SetActive(false);
        go.SetActive(true);
        Frames(1);
        Object.Destroy(go);
        Frames(1);
        // Destroying the active object reports disable before destroy.
        Assert.Equal("start update update disable enable disable destroy ", t["log"]);
    }

    [Fact]
    public void UICanvasMeasuresMapsAndFindsUnderTheRootCanvas()
    {
        List<RaycastResult> hits;
        // Before any root canvas exists, every query returns zero or null, and the raycast reports
        // false with null hits.
        Assert.Equal(Vector2.zero, UICanvas.size);
        Assert.Equal(Vector2.zero, UICanvas.designSize);
        Assert.Null(UICanvas.canvas);
        Assert.Null(UICanvas.worldCamera);
        Assert.Null(UICanvas.lowestEventLayer);
        Assert.Null(UICanvas.Find("a"));
        Assert.Null(UICanvas.FindComp("a", typeof(Image)));
        Assert.False(UICanvas.CheckGuiRaycastObjects(Vector3.zero, out hits));
        Assert.Null(hits);
        Assert.Equal(Vector2.zero, UICanvas.ScreenToAnchoredPos(null, Vector2.one));
        Assert.Equal(Vector3.zero, UICanvas.ScreenToWorldPos(null, Vector2.one));

        Screen.width = 720;
        Screen.height = 960;
        var root = Root();
        var scaler = root.GetComponent<CanvasScaler>();
        // Matching width (0) on a 720x960 screen scales by 720/1080 = 2/3, giving 1080x1440.
        // Matching height (1) scales by 960/1920 = 0.5, giving 1440x1920. At height 1600,
        // 1600/1920 gives 864 wide.
        Assert.Equal(new Vector2(1080, 1440), UICanvas.size);
        scaler.matchWidthOrHeight = 1;
        Assert.Equal(new Vector2(1440, 1920), UICanvas.size);
        Screen.height = 1600;
        Assert.Equal(new Vector2(864, 1920), UICanvas.size);
        Screen.width = 900;
        scaler.matchWidthOrHeight = 0;
        Assert.Equal(new Vector2(1080, 1920), UICanvas.size);
        Screen.width = 720;
        Screen.height = 960;
        scaler.matchWidthOrHeight = 0.5f;
        // At a half match on 720x960, the test expects size to equal the screen size, a scale of
        // 1, which the rect numbers below rely on.
        Assert.Equal(new Vector2(720, 960), UICanvas.size);
        Assert.Equal(new Vector2(1080, 1920), UICanvas.designSize);
        Assert.Same(root.gameObject, UICanvas.lowestEventLayer);
        var cam = new GameObject("cam").AddComponent<Camera>();
        cam.transform.position = new Vector3(1, 2, 3);
        root.GetComponent<Canvas>().worldCamera = cam;
        Assert.Same(cam, UICanvas.worldCamera);
        // A point 10 units straight ahead of the camera maps to the centre of the 720x960 screen.
        // Mapping that centre back is expected to return the camera's own position.
        Assert.Equal(new Vector2(360, 480), UICanvas.WorldToScreenPos(cam, new Vector3(1, 2, 13)));
        Assert.Equal(cam.transform.position, UICanvas.ScreenToWorldPos(cam, new Vector2(360, 480)));

        var a = Node("a", root, 100, 50, 200, typeof(Image));
        var b = Node("b", a, 0, 0, 50, typeof(Image));
        b.anchorMin = b.anchorMax = Vector2.zero;
        // At scale 1 the canvas centre is (360, 480). Node a's centre is at (460, 530), so its
        // 200-pixel rect starts at (360, 430).
        Assert.Equal(new Rect(360, 430, 200, 200), UICanvas.GetRectInScreen(a));
        var at = new Vector2(470, 530);
        // b is anchored to a's bottom-left corner (360, 430), so the screen point (470, 530)
        // becomes anchored (110, 100), and mapping back yields the same screen point.
        b.anchoredPosition = UICanvas.ScreenToAnchoredPos(b, at);
        Assert.Equal(at, UICanvas.AnchoredToScreenPos(b, Vector3.zero));
        Assert.Same(b.gameObject, UICanvas.Find("a/b"));
        Assert.Same(b.GetComponent<Image>(), UICanvas.FindComp("a/b", typeof(Image)));
        Assert.Null(UICanvas.Find("a/x"));
        Assert.True(UICanvas.CheckGuiRaycastObjects(at, out hits));
        // Raycast hits come nearest first: the child, then its parent, then the canvas.
        Assert.Equal(new[] { "b", "a", "UICanvas" }, hits.ConvertAll(h => h.gameObject.name));

        var child = new GameObject("child");
        child.transform.localPosition = new Vector3(5, 5, 5);
        child.transform.localRotation = Quaternion.Euler(0, 0, 30);
        child.transform.localScale = new Vector3(2, 2, 2);
        // AddChild resets the local position, rotation and scale and moves the object to layer 5.
        // Across the whole test, exactly one error is logged.
        UICanvas.AddChild(child);
        UICanvas.AddChild(null);
        Assert.Same(root, child.transform.parent);
        Assert.Equal(Vector3.zero, child.transform.localPosition);
        Assert.Equal(Quaternion.identity, child.transform.localRotation);
        Assert.Equal(Vector3.one, child.transform.localScale);
        Assert.Equal(5, child.layer);
        Assert.Single(Debug.errors);

        var other = new GameObject("Other");
        other.AddComponent<Canvas>();
        other.AddComponent<CanvasScaler>();
        root.gameObject.SetActive(false);
        // With the old root inactive, SwitchCanvas(null) returns a UICanvas on the other active
        // canvas. The static canvas points at it after one frame.
        UICanvas switched = UICanvas.SwitchCanvas(null);
        Assert.Same(other.GetComponent<UICanvas>(), switched);
        Frames(1);
        Assert.Same(other.GetComponent<Canvas>(), UICanvas.canvas);
    }

    [Fact]
    public void PageViewTurnsPagesOnLongDragsAndFlicks()
    {
        // The view is one 400-pixel page of a three-item ScrollView, so page n sits at content
        // offset -400n.
        var view = Node("view", Root(), 0, 0, 400, typeof(Image), typeof(ScrollView), typeof(PageView));
        var sv = view.GetComponent<ScrollView>();
        sv.content = Node("content", view, 0, 0, 400);
        sv.itemSize = new Vector2(400, 400);
        sv.numItems = 3;
        var pv = view.GetComponent<PageView>();
        pv.m_ScrollView = sv;
        LuaTable t = Lua(@"function t.enter(self, i) self.log = self.log .. '+' .. i end
            function t.leave(self, i) self.log = self.log .. '-' .. i .. ' ' end");
        pv.RegisterEnterEvent((LuaFunction)t["enter"], t);
        pv.RegisterLeaveEvent((LuaFunction)t["leave"], t);
        // A slow 240-pixel drag, more than half a page, turns to page 1. A slow 100-pixel drag
        // does not turn. The 61 frames let the snap settle before the position is read.
        Swipe(540, 960, -240, 0, 15);
        Frames(61);
        Assert.Equal(-400, sv.content.anchoredPosition.x);
        Swipe(540, 960, -100, 0, 15);
        Frames(61);
        Assert.Equal(-400, sv.content.anchoredPosition.x);
        // Two quick 30-pixel flicks each try to turn a page. The second stops at the last page,
        // -800.
        Swipe(540, 960, -30, 0, 2);
        Frames(61);
        Swipe(540, 960, -30, 0, 2);
        Frames(61);
        Assert.Equal(-800, sv.content.anchoredPosition.x);

        sv.motionType = ScrollView.MotionType.Vertical;
        Swipe(540, 960, 0, 240, 15);
        Frames(61);
        Assert.Equal(-400, sv.content.anchoredPosition.y);
        sv.loop = true;
        Swipe(540, 960, 0, 30, 2);
        Frames(61);
        Swipe(540, 960, 0, 30, 2);
        Frames(61);
        Assert.Equal(400, sv.content.anchoredPosition.y);
        // In loop mode, an instant jump to index 3 places the content at -1200, one page past the
        // last item.
        pv.SetPageIndex(3, true);
        Assert.Equal(-1200, sv.content.anchoredPosition.y);
        pv.SetPageIndex(2, false);
        Frames(30);
        // An animated move to page 2 is still under way after 30 frames, partway between -1200 and
        // -800.
        Assert.InRange(sv.content.anchoredPosition.y, -1000, -850);
        pv.Reset();
        Frames(11);
        Assert.Equal(2, pv.GetCurrPageIndex());
        Frames(2);
        Assert.Equal(0, sv.content.anchoredPosition.y);
        sv.numItems = 0;
        pv.SetPageIndex(5, true);
        // The log holds '+i' for each page entered and '-i ' for each page left. It ends with '+0'
        // after the jump on an empty view.
        Assert.Equal("+0-0 +1-1 +2-2 +1-1 +0-0 +2-2 +0-0 +2+2-2 +0-0 +0", t["log"]);
    }

    [Fact]
    public void ScrollRectExHandsDragsAlongTheParentsAxisToIt()
    {
        var root = Root();
        var outer = Node("outer", root, 0, 0, 600, typeof(Image), typeof(ScrollView));
        var view = outer.GetComponent<ScrollView>();
        view.content = Node("c", outer, 0, 0, 600);
        var inner = Node("inner", outer, 0, 0, 300, typeof(Image), typeof(ScrollRectEx)).GetComponent<ScrollRectEx>();
        inner.content = Node("c", inner.transform, 0, 0, 300);
        // The gesture starts sideways on the inner rect, so the outer ScrollView takes it and also
        // follows the later vertical move.
        EventSystem.Press(new Vector2(540, 960));
        EventSystem.Drag(new Vector2(520, 960));
        EventSystem.Drag(new Vector2(520, 1020));
        EventSystem.Release(new Vector2(520, 1020));
        Assert.Equal(new Vector2(-20, 60), view.content.anchoredPosition);
        // A gesture that starts vertically stays with the inner rect and leaves the outer content
        // unchanged.
        Swipe(540, 960, 0, 50, 1);
        Assert.Equal(new Vector2(-20, 60), view.content.anchoredPosition);
        Assert.Equal(new Vector2(0, 50), inner.content.anchoredPosition);

        var parent = Node("parent", root, 0, 640, 300, typeof(Image), typeof(ScrollRectEx)).GetComponent<ScrollRectEx>();
        parent.content = Node("c", parent.transform, 0, 0, 300);
        parent.vertical = false;
        var child = Node("child", parent.transform, 0, 0, 150, typeof(Image), typeof(ScrollRectEx)).GetComponent<ScrollRectEx>();
        child.content = Node("c", child.transform, 0, 0, 150);
        child.horizontal = false;
        // The parent scrolls only horizontally and the child only vertically, so each swipe goes
        // to whichever owns its main axis.
        Swipe(540, 1600, 40, 10, 1);
        Swipe(540, 1600, 10, 40, 1);
        Assert.Equal(new Vector2(40, 0), parent.content.anchoredPosition);
        Assert.Equal(new Vector2(0, 40), child.content.anchoredPosition);
        // Once the child also scrolls horizontally, it keeps the sideways swipe and moves on both
        // axes, and the parent stays put.
        child.horizontal = true;
        Swipe(540, 1600, 40, 10, 1);
        Assert.Equal(new Vector2(40, 0), parent.content.anchoredPosition);
        Assert.Equal(new Vector2(40, 50), child.content.anchoredPosition);

        var pv = outer.gameObject.AddComponent<PageView>();
        pv.m_ScrollView = view;
        view.itemSize = new Vector2(600, 600);
        view.numItems = 3;
        // With a PageView on the outer view, a short quick sideways flick turns it to page 1 at
        // -600.
        Swipe(540, 960, -40, 5, 2);
        Frames(61);
        Assert.Equal(-600, view.content.anchoredPosition.x);
    }
}
