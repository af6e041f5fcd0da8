// Licence bits of Permissions.AuthorisationsLookup (global namespace, as Permissions.cs is); the values are
// CEnabler's CT_*/CE_* constants.
public enum cpvAuths : uint
{
	Gccpvr = 0x00000001, Contactless = 0x00000002, CardSim = 0x00000004, McCpv = 0x00000008, HostSim = 0x00000010,
	Manager = 0x00000020, NoContact = 0x00000040, CardLogin = 0x00000080, CountTests = 0x00000100, TalderixLabTests = 0x00000200,
	FCpv = 0x00000400, Vepar = 0x00000800, Mobile = 0x00001000, Pure = 0x00002000, Eftpos = 0x00004000, Nets = 0x00008000,
	Dpas = 0x00010000, Fimeversion = 0x00040000, Datacard = 0x00080000, Cpt = 0x00100000, Cat = 0x00200000, Lite = 0x00400000,
	Nodongle = 0x00800000, Authorised = 0x01000000, Expired = 0x02000000, Qc = 0x40000000, Cancelled = 0x80000000
}

// The encoding Permissions puts on the body of an auth code before it is hashed and sent. The maker's
// encoding is not in this code: this is the plainest pair, each the inverse of the other.
public static class Validator
{
	public static byte[] BasicEncode(byte[] data)
	{
		return (byte[])data.Clone();
	}

	public static byte[] BasicDecode(byte[] data)
	{
		return (byte[])data.Clone();
	}
}
