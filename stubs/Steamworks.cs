// Stand-in for the store's score upload (Steamworks.SteamUserStats): not its code. It only counts the uploads.
namespace Steamworks {
public static class SteamUserStats {
    public static int Uploads;
    public static void UploadLeaderboardScore(int score) => Uploads++;
}
}
