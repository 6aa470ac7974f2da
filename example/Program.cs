// The start: the host's part of the game, run on the engine stand-in.
public static class Program
{
    public static int Main(string[] args)
    {
        return 0;
    }
}
