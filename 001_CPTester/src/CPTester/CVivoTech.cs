// Stand-in for the ViVOtech contactless reader, whose device and driver are not available here.
// It finds no device: Initialise fails, so opening it reports the failure, and it never sees a card.
namespace CPTester
{
	public class CVivoTech : CCardReader
	{
		public CVivoTech()
		{
			rdrType = SupportedReaders.ViVOtech;
		}

		public override bool Initialise(string info)
		{
			return false;
		}

		public override string GetReaderInfo()
		{
			return strReaderName[(int)rdrType] + " - no device";
		}

		public override ReaderStatus GetReaderStatus()
		{
			return ReaderStatus.RS_NoCard;
		}
	}
}
