using System.IO.Ports;

namespace CPTester
{
	/// <summary>
	/// The serial link of the Magtek IntelliStripe readers: one hex command per line out, one hex
	/// reply per line back. The port is opened on construction; a reply not there within a second
	/// reads as "".
	/// </summary>
	public class MTSerial
	{
		SerialPort port;

		public MTSerial(string portName)
		{
			port = new SerialPort(portName, 9600, Parity.None, 8, StopBits.One);
			port.NewLine = "\r";
			port.ReadTimeout = 1000;
			try
			{
				port.Open();
			}
			catch (System.Exception)
			{
			}
		}

		public bool IsOpen()
		{
			return port.IsOpen;
		}

		public void ClosePort()
		{
			port.Close();
		}

		public void WriteLine(string s)
		{
			if (port.IsOpen)
				port.WriteLine(s);
		}

		public string ReadLine()
		{
			try
			{
				return port.ReadLine().Trim();
			}
			catch (System.Exception)
			{
				return "";
			}
		}
	}
}
