/// <summary>
/// The keys of Resources/texts, written by Local.generateKeys.
/// </summary>
public static class Keys {
	/// <summary>
	/// Each value equals its name, because generateKeys writes one constant line per key of the
	/// texts file. Keys from here to getmoreslotserror name no object in the scene.
	/// </summary>
	public const string emptyslot = "emptyslot";
	public const string avatarsaved = "avatarsaved";
	public const string avatarloaded = "avatarloaded";
	public const string getmoreslots = "getmoreslots";
	public const string getmoreslotslocked = "getmoreslotslocked";
	public const string getmoreslotscompleted = "getmoreslotscompleted";
	public const string getmoreslotserror = "getmoreslotserror";
	/// <summary>
	/// From here on, each key is also the name of an object that Scene builds: a button's label, a
	/// Label, or the exporting TextMesh.
	/// </summary>
	public const string menu = "menu";
	public const string random = "random";
	public const string resetavatar = "resetavatar";
	public const string resetlayer = "resetlayer";
	public const string clear = "clear";
	public const string save = "save";
	public const string load = "load";
	public const string export = "export";
	public const string share = "share";
	public const string slots = "slots";
	public const string close = "close";
	public const string exporting = "exporting";
	public const string gdprtext = "gdprtext";
	public const string yes = "yes";
	public const string no = "no";
	public const string privacy = "privacy";
	public const string gdpr = "gdpr";
}
