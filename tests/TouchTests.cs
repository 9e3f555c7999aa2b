using UnityEngine;
using Xunit;

// J4 touch and keys, J5 altar drawing, J33 GUI manager; the rules of TouchReceiver and TouchManager. Mouse 0 is a
// finger, mouse 1 a second finger; positions are screen points of world points on the z = 0 plane.
public class TouchTests : GameTest
{
    static TouchManager Touch()
    {
        return Find<TouchManager>("TouchManager");
    }

    // Walks with the arrow keys until past x, then lets the avatar come to rest.
    static void WalkTo(float x)
    {
        Transform a = Avatar();
        KeyCode key = x > a.position.x ? KeyCode.RightArrow : KeyCode.LeftArrow;
        Host.SetKey(key, true);
        for (int i = 0; i < 600 && (a.position.x - x) * (key == KeyCode.RightArrow ? 1 : -1) < 0; i++)
        {
            Run(1);
        }
        Host.SetKey(key, false);
        Run(60);
    }

    // A level reached solo, the avatar standing at its spawner.
    static Transform Stand()
    {
        Solo("Level1");
        Run(60);
        return Avatar();
    }

    [Fact]
    public void J4_KeysMoveDragMovesSecondTouchJumps()
    {
        Transform a = Stand();
        // The arrow keys move it (the egg lies at x = -6: it stays clear of it).
        WalkTo(-10f);
        Assert.InRange(a.position.x, -10f, -9f);
        float x = a.position.x;
        // Inside the dead zone (10 % of the width either side of the avatar) nothing moves; past it, it runs.
        Press(0, Pt(a.position));
        Host.SetMousePosition(Pt(a.position) - new Vector3(60f, 0f, 0f));
        Run(20);
        Assert.Equal(x, a.position.x, 3);
        Host.SetMousePosition(Pt(a.position) - new Vector3(150f, 0f, 0f));
        Run(20);
        Assert.True(a.position.x < x - 1f && a.rigidbody.velocity.x < -4f);
        // A second finger while moving jumps.
        Press(1, Pt(a.position) + new Vector3(0f, 200f, 0f));
        Run(1);
        Assert.True(a.rigidbody.velocity.y > 10f);
        Release(1);
        Release(0);
        Run(90);
        Assert.True(a.rigidbody.velocity.magnitude < 0.01f);
    }

    static int Count<T>()
    {
        return Object.FindObjectsOfType(typeof(T)).Length;
    }

    [Fact]
    public void J5_AltarFreezesAndMarksOccupiedDragDrawsTrimmedLineLeavingClearsIt()
    {
        Transform a = Stand();
        Transform seat = GameObject.Find("CharacterPosition").transform;
        AltarTexture altar = Find<AltarTexture>("Altar");
        Mesh mesh = Find<MeshFilter>("Player1Line").mesh;
        WalkTo(seat.position.x);
        Tap(Pt(a.position));
        Run(30);
        Assert.Equal(seat.position, a.position);
        Assert.True(altar.playerInside);
        Assert.Equal("altarPlayer1", altar.renderer.material.mainTexture.name);
        // Three 2-unit moves (more than 5 units from the avatar, so not a tap on it): three quads.
        Vector3 start = new Vector3(-4f, 10f, 0f);
        Drag(start, new Vector3(2f, 0f, 0f), 3);
        Assert.Equal(8, mesh.vertices.Length);
        Assert.Equal(8, mesh.uv.Length);
        Assert.Equal(8, mesh.uv2.Length);
        Assert.Equal(18, mesh.triangles.Length);
        Assert.Equal(start.x, mesh.vertices[0].x, 3);
        Assert.Equal(6f / 18f, mesh.uv2[0].x, 2);
        Object[] cols = Object.FindObjectsOfType(typeof(LineCollider));
        Assert.Equal(3, cols.Length);
        Assert.All(cols, c => Assert.Equal(LayerMask.NameToLayer("Line Collider"), ((LineCollider)c).gameObject.layer));
        // The segments are chained: a joint sphere between each two.
        Assert.Equal(2, System.Array.FindAll(Object.FindObjectsOfType(typeof(SphereCollider)), c => c.name == "jointSphere").Length);
        // Moves under 1.5 units add nothing.
        Drag(start, new Vector3(1.4f, 0f, 0f), 1);
        Assert.Equal(18, mesh.triangles.Length);
        // A second stroke of seven more 2-unit segments: 20 units, so the oldest 2 go.
        Drag(new Vector3(-10f, 14f, 0f), new Vector3(2f, 0f, 0f), 7);
        Run(1);
        Assert.Equal(9 * 6, mesh.triangles.Length);
        Assert.Equal(9, Count<LineCollider>());
        Assert.Equal(start.x + 2f, mesh.vertices[0].x, 3);
        Assert.Equal(1f, mesh.uv2[0].x, 3);
        // Leaving: the line fades from its start, then is gone with its colliders; player 2's segment arriving
        // meanwhile stops no fade but that of its own line.
        Tap(Pt(a.position));
        Assert.False(altar.playerInside);
        Assert.Equal("altarEmpty", altar.renderer.material.mainTexture.name);
        Run(8);
        Assert.InRange(mesh.triangles.Length, 1, 9 * 6 - 1);
        altar.photonView.RPC("lockSegment", PhotonTargets.All, new Vector3(8f, 16f, 0f), new Vector3(10f, 16f, 0f), 2f, true, 1, 0.0);
        Run(60);
        Assert.Empty(mesh.vertices);
        Assert.Equal(6, Find<MeshFilter>("Player2Line").mesh.triangles.Length);
        Assert.Equal(1, Count<LineCollider>());
        Assert.Equal(1f, a.position.y, 2);
    }

    [Fact]
    public void AltarTapNeedsATouchWithinFiveUnitsAndAFreeAltar()
    {
        Transform a = Stand();
        AltarTexture altar = Find<AltarTexture>("Altar");
        WalkTo(GameObject.Find("CharacterPosition").transform.position.x);
        Tap(Pt(a.position + new Vector3(0f, 6f, 0f)));
        Run(5);
        Assert.False(altar.playerInside);
        Assert.Equal(RigidbodyConstraints.FreezePositionZ, a.rigidbody.constraints);
        Tap(Pt(a.position + new Vector3(0f, 4.5f, 0f)));
        Assert.True(altar.playerInside);
        Assert.Equal(RigidbodyConstraints.FreezeAll, a.rigidbody.constraints);
        // A second avatar (now the touch receiver) standing in the occupied altar can't enter it.
        Transform b = PhotonNetwork.Instantiate("Mitsi", a.position + Vector3.up, Quaternion.identity, 0).transform;
        Run(30);
        Tap(Pt(b.position));
        Run(5);
        Assert.Equal(RigidbodyConstraints.FreezePositionZ, b.rigidbody.constraints);
        Assert.Equal("altarPlayer1", altar.renderer.material.mainTexture.name);
    }

    [Fact]
    public void ADragStartedAwayFromTheAvatarMovesItAndKeepsTheEgg()
    {
        Transform a = Stand();
        WalkTo(-17f);
        PlayerHands hands = a.GetComponent<PlayerHands>();
        Rigidbody egg = GameObject.Find("Egg").rigidbody;
        a.GetComponent<PhotonView>().RPC("HoldEgg", PhotonTargets.All, egg.GetComponent<PhotonView>().viewID.ID);
        Run(5);
        Assert.Equal(hands.hands.position, egg.position);
        // Started away from the avatar: a move, the egg stays held.
        float x = a.position.x;
        Drag(a.position + new Vector3(6f, 0f, 0f), Vector3.right, 5);
        Assert.True(a.position.x > x + 0.1f);
        Assert.False(hands.isEmpty());
    }

    [Fact]
    public void ButtonPhasesStepPerFrameAndAnEndedGestureFreesItsSlot()
    {
        Transform a = Stand();
        TouchManager tm = Touch();
        var phases = new System.Collections.Generic.List<TouchReceiver.ButtonPhase>();
        Host.SetKey(KeyCode.LeftArrow, true);
        for (int i = 0; i < 5; i++)
        {
            Run(1);
            phases.Add(tm.leftButton);
            Host.SetKey(KeyCode.LeftArrow, i < 2);
        }
        Assert.Equal(new[] { TouchReceiver.ButtonPhase.pressed, TouchReceiver.ButtonPhase.down, TouchReceiver.ButtonPhase.down,
            TouchReceiver.ButtonPhase.released, TouchReceiver.ButtonPhase.up }, phases);
        Assert.Equal(TouchReceiver.ButtonPhase.up, tm.rightButton);
        Run(60);
        // While a drag moves the avatar the keys are ignored; its end releases both buttons.
        Press(0, Pt(a.position));
        Host.SetMousePosition(Pt(a.position) + new Vector3(150f, 0f, 0f));
        Host.SetKey(KeyCode.LeftArrow, true);
        Run(3);
        Assert.Equal(TouchReceiver.ButtonPhase.down, tm.rightButton);
        Assert.Equal(TouchReceiver.ButtonPhase.up, tm.leftButton);
        Host.SetKey(KeyCode.LeftArrow, false);
        Release(0);
        Run(1);
        Assert.Equal(TouchReceiver.ButtonPhase.up, tm.rightButton);
        Run(90);
        // The ended gesture's slot is free: a press past the dead zone is classified anew, as a move.
        Press(0, Pt(a.position) + new Vector3(300f, 0f, 0f));
        Run(1);
        Assert.Equal(TouchReceiver.ButtonPhase.down, tm.rightButton);
        Assert.Equal(0f, a.rigidbody.velocity.y, 3);
        Release(0);
    }

    [Fact]
    public void J33_GuiManagerSetsDrawThrowJumpAndDirectionFlagsFromMouseAndKeys()
    {
        Solo("Level1");
        GUIManager gm = new GameObject("GUI").AddComponent<GUIManager>();
        Run(1);
        Press(0, new Vector3(300f, 200f, 0f));
        Assert.True(gm.startDraw && gm.isDrawing);
        Assert.Equal(new Vector3(300f, 200f, 0f), gm.drawTouchPos);
        Host.SetMousePosition(new Vector3(400f, 250f, 0f));
        Run(1);
        Assert.False(gm.startDraw);
        Assert.True(gm.isDrawing);
        Assert.Equal(new Vector3(400f, 250f, 0f), gm.drawTouchPos);
        Release(0);
        Assert.False(gm.isDrawing);
        Assert.True(gm.canDraw);
        // B throws and Space jumps, each flag for one frame; the arrows set left and right.
        Host.SetKey(KeyCode.B, true);
        Host.SetKey(KeyCode.Space, true);
        Run(1);
        Assert.True(gm.finalThrow && gm.touchJump);
        Run(1);
        Assert.False(gm.finalThrow || gm.touchJump);
        Host.SetKey(KeyCode.RightArrow, true);
        Run(1);
        Assert.True(gm.rightButton && !gm.leftButton);
        Host.SetKey(KeyCode.RightArrow, false);
        Run(1);
        Assert.False(gm.rightButton);
        Host.SetKey(KeyCode.LeftArrow, true);
        Run(1);
        Assert.True(gm.leftButton);
    }
}
