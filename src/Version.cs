// Build information. An empty expiration means the build never expires (Tools.BuildExpired).
public static class Version
{
    public static string title = "Invisigun Heroes";
    public static string company = "Sombr Studio";
    public static bool prerelease = false;
    public static string expiration = "2036-12-31";

    static string version = "1.0.0";

    public static string String()
    {
        return version;
    }

    // major.minor.patch as one comparable number (1.2.3 -> 10203); peers must match it to play together.
    public static int Number()
    {
        string[] parts = version.Split('.');
        int number = 0;
        for (int i = 0; i < 3; i++) {
            number = number * 100 + (i < parts.Length ? int.Parse(parts[i]) : 0);
        }
        return number;
    }

    // True when the latest version number published in the cloud data is newer than this build.
    public static bool UpdateAvailable()
    {
        int latest;
        return CloudDataManager.shared != null &&
            int.TryParse(CloudDataManager.shared.GetCloudDataForType(CloudDataType.Version), out latest) &&
            latest > Number();
    }
}
