public class SteamManager { }
