/*
 * Keeps byte-array register values for each pipe, holding one PipeRegistry per pipe in a list that
 * starts with an admin pipe and an identity pipe of fixed values. Reads and writes go through a
 * pipe lookup that creates and appends an empty registry for any unknown pipe, so reads never
 * fail.
 */
using System.Collections;

namespace CPTester
{
	class HCIRegistry
	{
		private ArrayList pipeRegistries;
		private PipeRegistry admin;
		private PipeRegistry identity;
		private void InitAdmin()
		{
			admin = new PipeRegistry((byte)HCI_PIPE.ADM_PIPE);
			admin.SetItem((byte)HCI_REG.ADM_N_PATCH_VERSION, new byte[]{0x01, 0x02, 0x03, 0x04, 0x55, 0xAA, 0xBB, 0x22});
			admin.SetItem((byte)HCI_REG.ADM_Y_CARD_TYPE, new byte[]{125});
			// The register is set to an empty array, which reads back the same as a register that
			// was never set.
			admin.SetItem((byte)HCI_REG.ADM_B_SPI_DETECT, new byte[]{});
			admin.SetItem((byte)HCI_REG.ADM_B_SPI_PRESENT, new byte[]{0});
		}

		private void InitIdentity()
		{
			identity = new PipeRegistry((byte)HCI_PIPE.ID_PIPE);
			identity.SetItem((byte)HCI_REG.ID_N_SIM_PIN_REQUIREMENTS, new byte[]{5, 255, 255, 35, 33, 34, 36, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255});
		}

		public HCIRegistry()
		{
			pipeRegistries = new ArrayList(5);
			// Clear builds fresh admin and identity registries, so construction and a reset give
			// the same two-pipe start.
			Clear();
		}

		public void Clear()
		{
			pipeRegistries.Clear();

			InitAdmin();
			InitIdentity();

			pipeRegistries.Add(admin);
			pipeRegistries.Add(identity);
		}

		private PipeRegistry GetRegistry(byte pipe)
		{
			for(int count = 0; count < pipeRegistries.Count; count++)
			{
				if (((PipeRegistry)pipeRegistries[count]).pipeID == pipe)
				{
					return (PipeRegistry)pipeRegistries[count];
				}
			}

			// An unknown pipe is added even on a read, so GetItem can also grow the list.
			PipeRegistry ret = new PipeRegistry(pipe);
			pipeRegistries.Add(ret);
			return ret;
		}

		public void SetItem(byte pipe, byte id, byte[] value)
		{
			PipeRegistry reg = GetRegistry(pipe);
			reg.SetItem(id, value);
		}
		public byte[] GetItem(byte pipe, byte id)
		{
			PipeRegistry reg = GetRegistry(pipe);
			return(reg.GetItem(id));
		}
	}

	// The pipes and registers of the MP65's simulated HCI registry.
	enum HCI_PIPE : byte { ADM_PIPE = 1, ID_PIPE = 2 }
	enum HCI_REG : byte { ADM_N_PATCH_VERSION, ADM_Y_CARD_TYPE, ADM_B_SPI_DETECT, ADM_B_SPI_PRESENT, ID_N_SIM_PIN_REQUIREMENTS }
}
