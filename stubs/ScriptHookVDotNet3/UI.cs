// Stand-in for the game and its script API: what the game shows on screen is printed instead.
namespace GTA.UI
{
    public static class Notification
    {
        public static void PostTicker(string message, bool isImportant, bool cacheMessage)
        {
            World.Print("ticker: " + message);
        }
    }

    public static class Screen
    {
        public static void ShowSubtitle(string message, int duration)
        {
            World.Print("subtitle: " + message);
        }
    }
}
