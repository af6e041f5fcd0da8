namespace CardSim
{
	/// <summary>
	/// A codestype for every TLV is specified in the emv specifications - This enumeration represents the ones the app is concerned with.
	/// </summary>
	public enum TLVCodeStyle 
	{
		unknown,
		literal,
		@var,
		a,
		an,
		ans,
		b,
		bn,
		n
	};


    
}
