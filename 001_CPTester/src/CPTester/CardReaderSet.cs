/*
 * Groups up to two card readers behind one interface, so callers can drive whichever reader
 * currently holds a card. A bitmask chooses which readers are polled, with 0x01 for the first and
 * 0x02 for the second. PollForCard walks those readers and records in activeReader which one
 * reports a card. Card commands such as APDU, Mifare, activation and mag stripe reads then go to
 * that reader alone, while power, eject, polling and initialisation go to both. SetReaderState
 * turns the main form's system state into reader LED commands and image modes on
 * FormMain.currentInstance.
 */
using System.IO.Ports;

namespace CPTester
{
    public class CardReaderSet
    {
        /// <summary>
        /// Fixed at two slots. Slot 1 may be null and is checked before it is called. Slot 0 is
        /// called directly by Eject, EjectPath, LoadCard, Poll, GetActive and Initialise.
        /// </summary>
        CCardReader[] reader = null;
        /// <summary>
        /// Index into reader that every single-reader call uses. It starts at 0 and is changed by
        /// PollForCard and SwitchReaders.
        /// </summary>
        public int activeReader;
        /// <summary>
        /// polling[i] true means reader i is included in PollForCard. A flag is only set for a
        /// non-null reader, apart from the fallback in SetActiveReaders.
        /// </summary>
        bool[] polling = new bool[2];

        /// <summary>
        /// No fallback is applied here, unlike SetActiveReaders, so active = 0 leaves neither
        /// reader polled and PollForCard returns RS_NoCard.
        /// </summary>
        public CardReaderSet(CCardReader reader1, CCardReader reader2, int active)
        {
            reader = new CCardReader[2];

            reader[0] = reader1;
            reader[1] = reader2;
            polling[0] = ((reader[0] != null) && ((active & 0x01) != 0));
            polling[1] = ((reader[1] != null) && ((active & 0x02) != 0));

            activeReader = 0;
        }

        public void SetActiveReaders(int active)
        {
            polling[0] = ((reader[0] != null) && ((active & 0x01) != 0));
            polling[1] = ((reader[1] != null) && ((active & 0x02) != 0));

            // With no reader selected, slot 0 is polled anyway, so active = 0 behaves like 0x01.
            if (!polling[0] && !polling[1])
            {
                polling[0] = true;
            }
        }


        public void PowerChange(bool wakeUp)
        {
            for (int i = 0; i < reader.Length; i++)
            {
                if (reader[i] != null)
                {
                    if (wakeUp)
                    {
                        reader[i].WakeUp();
                    }
                    else
                    {
                        reader[i].EnterSleep();
                    }
                }
            }
        }

        /// <summary>
        /// The first reader's prompt images go to list 1, which defaults to an array of five nulls.
        /// List 2 is only assigned when a second reader exists. The form's current state is then
        /// re-applied through SetReaderState.
        /// </summary>
        public void SetImageList()
        {
            if (reader[0] != null && reader[0].promptImages != null)
            {
                FormMain.currentInstance.promptImageList1 = reader[0].promptImages;
            }
            else
            {
                FormMain.currentInstance.promptImageList1 = new string[5];
            }

            if (reader[1] != null)
            {
                if (reader[1].promptImages != null)
                {
                    FormMain.currentInstance.promptImageList2 = reader[1].promptImages;
                }
                else
                {
                    FormMain.currentInstance.promptImageList2 = new string[5];
                }

            }

            SetReaderState(FormMain.currentInstance.GetCurrentState());
        }

        public void SetCurrent(bool current)
        {
            if (reader[0] != null)
            {
                reader[0].SetCurrent(current);
            }
            if (reader[1] != null)
            {
                reader[1].SetCurrent(current);
            }
        }

        /// <summary>
        /// Rebuilds the bitmask from the flags; both polled gives 0x03. After the fallback it can
        /// report 0x01 even though 0 was passed in.
        /// </summary>
        public int GetPolling()
        {
            int p = polling[0] ? 0x01 : 0x00;

            if (polling[1])
            {
                p |= 0x02;
            }
            return p;
        }

        /// <summary>
        /// Reader 0 is polled first and wins if both readers hold a card. With no card anywhere,
        /// the status of the last polled reader is returned, or RS_NoCard if none is polled, and
        /// activeReader keeps its old value.
        /// </summary>
        public CCardReader.ReaderStatus PollForCard()
        {
            CCardReader.ReaderStatus stat = CCardReader.ReaderStatus.RS_NoCard;

            if (polling[0])
            {
                reader[0].PollingMode04();
                stat = reader[0].GetReaderStatus();
                if ((stat & CCardReader.ReaderStatus.RS_CardPresent) != 0)
                {
                    activeReader = 0;
                    return stat;
                }
            }
            if ((reader[1] != null) && polling[1])
            {
                reader[1].PollingMode04();
                stat = reader[1].GetReaderStatus();
                if ((stat & CCardReader.ReaderStatus.RS_CardPresent) != 0)
                {
                    activeReader = 1;
                    return stat;
                }
            }
            return stat;
        }

        /// <summary>
        /// This method and Poll04 act on the reader chosen by the last successful poll or switch.
        /// </summary>
        public void PollingMode03()
        {
            reader[activeReader].PollingMode03();
        }

        public CCardReader.ReaderStatus Poll04()
        {
            reader[activeReader].PollingMode04();
            return reader[activeReader].GetReaderStatus();
        }

        public void Eject()
        {
            reader[0].Eject();
            if (reader[1] != null)
            {
                reader[1].Eject();
            }
        }

        public CCardReader.EJECT_PATH EjectPath
        {
            set
            {
                reader[0].EjectPath = value;
                if (reader[1] != null)
                {
                    reader[1].EjectPath = value;
                }
            }
        }

        /// <summary>
        /// Only the first reader is asked to load a card.
        /// </summary>
        public bool LoadCard()
        {
            bool okay = reader[0].LoadCard();

            return okay;
        }

        /// <summary>
        /// Modes passed to the form are 1 for ready, 2 for card in or testing and 3 for test done;
        /// they stay -1 for a reader the state does not touch. For example, SS_TESTING with
        /// activeReader 1 and both readers polled turns both green LEDs off and passes (-1, 2).
        /// States not listed send no commands and pass (-1, -1).
        /// </summary>
        public void SetReaderState(FormMain.SystemState newState)
        {
            int r1Mode = -1;
            int r2Mode = -1;

            switch (newState)
            {
                case FormMain.SystemState.SS_READY:
                    if (polling[0])
                    {
                        r1Mode = 1;
                        reader[0].SpecialCommand("L Green On");
                    }
                    if ((reader[1] != null) && polling[1])
                    {
                        reader[1].SpecialCommand("L Green On");
                        r2Mode = 1;
                    }
                    break;
                case FormMain.SystemState.SS_CARD_IN:
                case FormMain.SystemState.SS_TESTING:
                    if (activeReader == 0)
                    {
                        r1Mode = 2;
                    }
                    // Reader 0's LED is switched off whether or not it is polled.
                    reader[0].SpecialCommand("L Green Off");
                    if ((reader[1] != null) && polling[1])
                    {
                        reader[1].SpecialCommand("L Green Off");
                        if (activeReader == 1)
                        {
                            r2Mode = 2;
                        }
                    }
                    break;

                // Only the active reader's LED is lit, and reader 1 is used here even if it is not
                // polled.
                case FormMain.SystemState.SS_TEST_DONE:
                    if (activeReader == 0)
                    {
                        reader[0].SpecialCommand("L Green On");
                        r1Mode = 3;
                    }
                    else if (reader[1] != null)
                    {
                        reader[1].SpecialCommand("L Green On");
                        r2Mode = 3;

                    }
                    break;
            }

            FormMain.currentInstance.SetCardReaderImage(r1Mode, r2Mode);
        }

        public string GetMagStripeData()
        {
            return reader[activeReader].GetMagStripeData();
        }

        /// <summary>
        /// Toggles between the two slots; without a second reader it always lands on 0.
        /// </summary>
        public void SwitchReaders()
        {
            if (activeReader == 1)
            {
                activeReader = 0;
            }
            else if (reader[1] != null)
            {
                activeReader = 1;
            }
        }

        public void Poll()
        {
            reader[0].Poll();
            if (reader[1] != null)
            {
                reader[1].Poll();
            }
        }
        public bool GetActive()
        {
            if (reader[0].GetActive())
            {
                return true;
            }
            if (reader[1] != null && reader[1].GetActive())
            {
                return true;
            }
            return false;
        }

        public void Initialise(string info)
        {
            reader[0].Initialise(info);
            if (reader[1] != null)
            {
                reader[1].Initialise(info);
            }
        }

        public string GetReaderModel()
        {
            return reader[activeReader].GetReaderModel();
        }

        /// <summary>
        /// An empty slot falls back to the active reader's model. An index other than 0 or 1 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public string GetReaderModel(int whichReader)
        {
            if(reader[whichReader] != null)
            {
                return reader[whichReader].GetReaderModel();
            }
            return reader[activeReader].GetReaderModel();
        }

        /// <summary>
        /// The object casts force a reference comparison even if CCardReader overloads ==. A null
        /// argument matches an empty second slot, so IsIncluded(null) is true when only one reader
        /// exists.
        /// </summary>
        public bool IsIncluded(CCardReader rdr)
        {
            return ((object)rdr == (object)reader[0] || (object)rdr == (object)reader[1]);
        }

        /// <summary>
        /// This command and all those after it go only to the active reader.
        /// </summary>
        public void SpecialCommand(string command)
        {
            reader[activeReader].SpecialCommand(command);
        }

        public byte[] ActivateCard()
        {
            return reader[activeReader].ActivateCard();
        }

        public byte[] APDU(byte[] apdu)
        {
            return reader[activeReader].APDU(apdu);
        }

        public byte[] MifareCommand(CCardReader.MifareCommands command, int sector, int block, byte[] data)
        {
            return reader[activeReader].MifareCommand(command, sector, block, data);
        }

        public void DeactivateCard()
        {
            reader[activeReader].DeactivateCard();
        }

        public bool IsCapable(string ofWhat)
        {
            return reader[activeReader].IsCapable(ofWhat);
        }

        public CCardReader.ReaderCaps GetReaderCaps()
        {
            return reader[activeReader].GetReaderCaps();
        }
    }
}
