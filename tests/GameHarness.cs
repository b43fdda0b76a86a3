using System;
using System.Reflection;
using System.Windows.Forms;
using Creed_Arena;
using Microsoft.Xna.Framework;
using Xunit;
using XKeys = Microsoft.Xna.Framework.Input.Keys;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The game as Program.Main starts it, driven frame by frame: after each Update the script runs
// and says whether to go on; keys and clicks are fed through the stand-in's window.
class TestArena : CreedArena
{
    public Func<TestArena, bool> Script;
    public int Frame;
    Exception error;

    protected override void Update(GameTime gameTime)
    {
        base.Update(gameTime);
        Frame++;
        try { if (!Script(this)) Exit(); }
        catch (Exception e) { error = e; Exit(); }
    }

    public static TestArena Play(Func<TestArena, bool> script)
    {
        var game = new TestArena { Script = script };
        game.Run();
        if (game.error != null) throw new Exception("script failed at frame " + game.Frame, game.error);
        return game;
    }

    void Raise(string method, EventArgs e)
    {
        typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { e });
    }

    public void KeyDown(XKeys key) { Raise("OnKeyDown", new KeyEventArgs((Keys)(int)key)); }
    public void KeyUp(XKeys key) { Raise("OnKeyUp", new KeyEventArgs((Keys)(int)key)); }
    public void MouseTo(int x, int y) { Raise("OnMouseMove", new MouseEventArgs(MouseButtons.None, 0, x, y, 0)); }
    public void MouseDown(int x, int y, MouseButtons button = MouseButtons.Left) { Raise("OnMouseDown", new MouseEventArgs(button, 1, x, y, 0)); }
    public void MouseUp(int x, int y, MouseButtons button = MouseButtons.Left) { Raise("OnMouseUp", new MouseEventArgs(button, 1, x, y, 0)); }

    // Holds a key for a few frames from `start` on, so edge detection sees it pressed then released.
    public bool Tap(XKeys key, int start)
    {
        if (Frame == start) KeyDown(key);
        if (Frame == start + 3) KeyUp(key);
        return Frame > start + 5;
    }
}
