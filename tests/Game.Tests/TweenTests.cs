/*
 * Runs cctween actions through CCActionManager.runAction on live objects, then checks position,
 * scale and alpha after set frame counts. The expected values fit frames of 1/60 s: 15 frames is a
 * quarter of a one-second action, 30 is half, and 61 passes its end. Near accepts a vector within
 * 0.01 of the target.
 */
using cctween;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class TweenTests : WorldTest
{
    static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 0.01f, expected + " != " + actual);
    }

    [Fact]
    public void MoveToEasesEachPositionKindOntoItsTarget()
    {
        var parent = new GameObject("parent");
        parent.transform.position = new Vector3(100, 0, 0);
        var world = new GameObject("world");
        world.transform.SetParent(parent.transform, false);
        var local = new GameObject("local");
        var ui = new GameObject("ui").AddComponent<Image>();
        // world starts at world position 100 through its parent and moves in world space; local
        // moves in local space, and ui by its anchored position.
        CCActionManager.runAction(world, CCMoveTo.create(1, new Vector3(8, 0, 0), EPositionType.position));
        CCActionManager.runAction(local, CCMoveTo.create(1, new Vector3(0, 8, 0)));
        CCActionManager.runAction(ui.gameObject, CCMoveTo.create(1, new Vector3(0, 0, 8), EPositionType.anchoredPosition));

        Frames(15);
        // At a quarter of the time a move has covered 1/8 of its way, which fits an ease of 2t² in
        // the first half: 2 × 0.25² = 0.125. That puts world at 100 + (8 − 100) × 0.125 = 88.5,
        // and local and ui at 8 × 0.125 = 1.
        Near(new Vector3(88.5f, 0, 0), world.transform.position);
        Near(new Vector3(0, 1, 0), local.transform.localPosition);
        Near(new Vector3(0, 0, 1), ui.rectTransform.anchoredPosition3D);
        Frames(46);
        Near(new Vector3(8, 0, 0), world.transform.position);
        Near(new Vector3(0, 8, 0), local.transform.localPosition);
        Near(new Vector3(0, 0, 8), ui.rectTransform.anchoredPosition3D);
    }

    [Fact]
    public void JumpToRisesByTheHeightInEachJumpAndLands()
    {
        var go = new GameObject("jumper");
        go.transform.localPosition = new Vector3(2, 0, 0);
        // Duration 1, target (10, 0, 0), height 3 and two jumps, starting from x = 2.
        CCJumpTo jump = CCJumpTo.create(1, new Vector3(10, 0, 0), 3, 2);
        CCActionManager.runAction(go, jump);
        Frames(15);
        // x moves evenly, 2 + 8 × 0.25 = 4, while y peaks at 3 halfway through the first jump; at
        // 45 frames x is 8 at the second jump's peak.
        Near(new Vector3(4, 3, 0), go.transform.localPosition);
        Frames(30);
        Near(new Vector3(8, 3, 0), go.transform.localPosition);
        Frames(16);
        Near(new Vector3(10, 0, 0), go.transform.localPosition);
        go.transform.localPosition = new Vector3(2, 0, 0);
        // The finished action is run again and restarts from the reset position.
        CCActionManager.runAction(go, jump);
        Frames(61);
        Near(new Vector3(10, 0, 0), go.transform.localPosition);
    }

    [Fact]
    public void BezierToFollowsTheCurveToItsEnd()
    {
        var go = new GameObject("curve");
        go.transform.localPosition = new Vector3(2, 0, 0);
        var config = new ccBezierConfig
        {
            controlPoint_1 = new Vector3(2, 8, 0),
            controlPoint_2 = new Vector3(10, 8, 0),
            endPosition = new Vector3(10, 0, 0),
        };
        CCActionManager.runAction(go, CCBezierTo.create(1, config));
        Frames(30);
        // At half time the fraction is 0.5, and the cubic curve gives 0.125·P0 + 0.375·P1 +
        // 0.375·P2 + 0.125·P3 = (6, 6) from the start (2,0) and the three config points.
        Near(new Vector3(6, 6, 0), go.transform.localPosition);
        Frames(31);
        Near(new Vector3(10, 0, 0), go.transform.localPosition);
    }

    [Fact]
    public void ScaleByMultipliesTheStartScale()
    {
        var go = new GameObject("scaled");
        go.transform.localScale = new Vector3(2, 2, 2);
        CCActionManager.runAction(go, CCScaleBy.create(1, 1.5f));
        Frames(30);
        // 2 × 1.5 = 3 at the end, so halfway is 2.5.
        Near(new Vector3(2.5f, 2.5f, 2.5f), go.transform.localScale);
        Frames(31);
        Near(new Vector3(3, 3, 3), go.transform.localScale);
    }

    [Fact]
    public void AlphaToFadesTheTargetAndItsChildrenWhenAsked()
    {
        var alone = new GameObject("alone").AddComponent<Image>();
        var parent = new GameObject("parent").AddComponent<Image>();
        var child = new GameObject("child").AddComponent<Image>();
        child.transform.SetParent(parent.transform);
        var skipped = new GameObject("skipped").AddComponent<Image>();
        skipped.transform.SetParent(alone.transform);
        // With false, alone's child skipped stays at alpha 1; with true, parent's child fades
        // along with it.
        CCAlphaTo fade = CCAlphaTo.create(1, 1, 0, false);
        CCActionManager.runAction(alone.gameObject, fade);
        CCActionManager.runAction(parent.gameObject, CCAlphaTo.create(1, 1, 0, true));
        Frames(15);
        // Alpha moves evenly rather than eased: a quarter of the way from 1 to 0 gives 0.75.
        Assert.Equal(0.75f, alone.GetComponent<CanvasRenderer>().GetAlpha(), 2);
        Assert.Equal(0.75f, child.GetComponent<CanvasRenderer>().GetAlpha(), 2);
        Frames(46);
        Assert.Equal(0f, parent.GetComponent<CanvasRenderer>().GetAlpha(), 2);
        Assert.Equal(0f, child.GetComponent<CanvasRenderer>().GetAlpha(), 2);
        Assert.Equal(1f, skipped.GetComponent<CanvasRenderer>().GetAlpha(), 2);
        var other = new GameObject("other").AddComponent<Image>();
        // The finished fade is reused on a new target, and alone stays at 0 rather than
        // restarting.
        CCActionManager.runAction(other.gameObject, fade);
        Frames(61);
        Assert.Equal(0f, other.GetComponent<CanvasRenderer>().GetAlpha(), 2);
        Assert.Equal(0f, alone.GetComponent<CanvasRenderer>().GetAlpha(), 2);
    }

    [Fact]
    public void ThreeDAlphaToFadesEveryMaterialUnderTheTarget()
    {
        var root = new GameObject("root").AddComponent<Renderer>();
        // With two materials on root and one on its child, the fade must reach every material
        // under the target.
        root.materials = new[] { root.material, new Material(root.material) };
        var child = new GameObject("child").AddComponent<Renderer>();
        child.transform.SetParent(root.transform);
        CC3DAlphaTo fade = CC3DAlphaTo.create(1, 1, 0.5f);
        CCActionManager.runAction(root.gameObject, fade);
        Frames(61);
        Assert.Equal(0.5f, root.materials[0].color.a, 2);
        Assert.Equal(0.5f, root.materials[1].color.a, 2);
        Assert.Equal(0.5f, child.material.color.a, 2);
        var other = new GameObject("other").AddComponent<Renderer>();
        CCActionManager.runAction(other.gameObject, fade);
        Frames(61);
        Assert.Equal(0.5f, other.material.color.a, 2);
        Assert.Equal(0.5f, root.material.color.a, 2);
    }

    [Fact]
    public void DelayTimeChangesNothingAndEndsAfterItsTime()
    {
        var go = new GameObject("idle");
        go.transform.localPosition = new Vector3(1, 2, 3);
        CCDelayTime delay = CCDelayTime.create(0.5f);
        CCActionManager.runAction(go, delay);
        Frames(29);
        // update(0) advances by nothing and returns whether the delay is done: false at 29 frames
        // (about 0.48 s) and true at 31 (about 0.52 s).
        Assert.False(delay.update(0));
        Frames(2);
        Assert.True(delay.update(0));
        Near(new Vector3(1, 2, 3), go.transform.localPosition);
    }

    [Fact]
    public void ZeroDurationFinishesAtOnceAndADestroyedTargetStopsQuietly()
    {
        var quick = new GameObject("quick");
        // A zero duration puts the object on its target by the first frame.
        CCActionManager.runAction(quick, CCMoveTo.create(0, new Vector3(5, 0, 0)));
        var doomed = new GameObject("doomed");
        CCActionManager.runAction(doomed, CCJumpTo.create(1, new Vector3(5, 0, 0), 1, 1));
        Frames(1);
        Near(new Vector3(5, 0, 0), quick.transform.localPosition);
        // The target is destroyed mid-jump, and the next 60 frames must log no error; the null
        // check uses Unity's overloaded equality.
        Object.Destroy(doomed);
        Frames(60);
        Assert.True(doomed == null);
        Assert.Empty(Debug.errors);
    }
}
