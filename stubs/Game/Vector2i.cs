// Stand-in for the game's Vector2i: an integer cell position (x, y) in an inventory grid.
public struct Vector2i
{
    public int x;
    public int y;

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public static bool operator ==(Vector2i a, Vector2i b) => a.x == b.x && a.y == b.y;

    public static bool operator !=(Vector2i a, Vector2i b) => !(a == b);

    public override bool Equals(object other) => other is Vector2i v && v == this;

    public override int GetHashCode() => x * 397 ^ y;

    public override string ToString() => "(" + x + ", " + y + ")";
}
