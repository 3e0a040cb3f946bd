/*
 * Entry point: passes the arguments unchanged to DesktopProgram.Start on a single-threaded
 * apartment thread.
 */
namespace Launcher;

static class EntryPoint
{
    [STAThread]
    static void Main(string[] args) => DesktopProgram.Start(args);
}
