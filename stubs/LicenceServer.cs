// Stand-in for the game's licence server, which answers whether a serial number may run the game.
// There is no licence server here, so it refuses every serial.
public static class LicenceServer {
	public enum Answers { VALID, INVALID, DISABLED, ERROR }

	public static Answers Check(string serialNumber) {
		return Answers.INVALID;
	}
}
