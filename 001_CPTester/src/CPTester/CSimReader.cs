/*
 * Acts as a card reader backed by a CardSimulator loaded from a file, in a contact or contactless
 * mode fixed at construction. Initialise opens the VirtuaReader window and InsertCard loads a
 * card. The status, ATR, APDU and stripe calls are answered from that card, or with fixed empty
 * replies while none is inserted. APDUs, their responses and each ATR are written to the
 * engineering log.
 */
using System.IO;
using System.Windows.Forms;

using CardSim;

namespace CPTester
{
   public class CSimReader : CCardReader
   {
        /// <summary>
        /// In contact mode only, a simdon.txt in the application folder supplies the dongle number
        /// and sets m_bDongle.
        /// </summary>
        public CSimReader(bool cl)
        {
            card = null;
            gui = null;
            magDataSent = false;
            SetActive(true);
            rdrType = cl ? SupportedReaders.CT_CARD_SIM_CONTACTLESS : SupportedReaders.CT_CARD_SIM_CONTACT;

            lastSimFile = string.Empty;
            contactless = cl;
            string dongleFile = FormMain.m_sAppPath + "\\simdon.txt";
            if (!cl && File.Exists(dongleFile))
            {
                dongleNum = File.ReadAllText(dongleFile);
                m_bDongle = true;
            }
            else
                dongleNum = string.Empty;
        }

        public override string GetDongleNumber()
        {
            return dongleNum;
        }

        /// <summary>
        /// In contactless mode, the image list is defined only when none exists yet.
        /// </summary>
        public override bool Initialise(string info)
        {
            if (contactless && promptImages == null)
                DefineImageList("ccclg");
            gui = new VirtuaReader(this);
            gui.Show();
            return true;
        }

        /// <summary>
        /// Clears magDataSent so that the new card's stripe data is reported as available again.
        /// </summary>
        public void InsertCard(string simPath)
        {
            card = new CardSimulator(simPath, "1234");
            magDataSent = false;
            lastSimFile = simPath;
        }

        /// <summary>
        /// Contact mode adds the stripe-device capability when the fourth track is longer than six
        /// characters. Contactless mode adds stripe reading when the second track is.
        /// </summary>
        public override ReaderCaps GetReaderCaps()
        {
            if (contactless)
            {
                if (card != null && card.magtracks[1].Length > 6)
                    return ReaderCaps.RC_CONTACTLESS | ReaderCaps.RC_MAG_STRIPE_READER;
                return ReaderCaps.RC_CONTACTLESS;
            }

            if (card != null && card.magtracks[3].Length > 6)
                return ReaderCaps.RC_EMV_CONTACT | ReaderCaps.RC_MAG_STRIPE_READER  | ReaderCaps.RC_MAG_STRIPE_DEVICE;
            return ReaderCaps.RC_EMV_CONTACT | ReaderCaps.RC_MAG_STRIPE_READER;
        } // get reader caps

        /// <summary>
        /// With no card, an empty ATR is returned and still logged.
        /// </summary>
        public override byte[] ActivateCard()
        {
            byte[] atr;
            if (card != null)
                atr = card.StartCard();
            else
                atr = new byte[0];

            FormMain.engineeringLog.CardATR(atr);
            return atr;
        }

        public override void DeactivateCard()
        {
            if (card != null)
                card.StopCard();
        }

        public override string GetReaderInfo()
        {
            string ret = "Internal Reader Simulation Module - ";
            return ret + (contactless ? "Contactless Mode" : "Contact Mode");
        }

        public override ReaderStatus GetReaderStatus()
        {
            ReaderStatus status = ReaderStatus.RS_NoCard;
            if (card != null)
            {
                status = ReaderStatus.RS_CardPresent;
                // Mag data is reported as available until it has been read once; magDataSent is
                // reset when a new card goes in.
                if (!magDataSent)
                {
                    if (card.magtracks.Length > 0)
                        status |= ReaderStatus.RS_MagDataAvailable;
                }
            }
            return status;
        }

        /// <summary>
        /// Requires Initialise to have run, because the window's insert button is re-enabled here.
        /// </summary>
        public override void Eject()
        {
            card = null;
            gui.InsertButton.Enabled = true;
        }

        /// <summary>
        /// Joins the four tracks with @ and sets magDataSent, which stops later status calls from
        /// reporting stripe data. With no card it returns four Blank placeholders and leaves the
        /// flag unset.
        /// </summary>
        public override string GetMagStripeData()
        {
            if (card != null)
            {
                magDataSent = true;
                return card.magtracks[0] + "@" + card.magtracks[1] + "@" + card.magtracks[2] + "@" + card.magtracks[3];
            }
            return "Blank@Blank@Blank@Blank";
        }

        /// <summary>
        /// Commands of four bytes or fewer, and any command sent with no card, get a fixed two-byte
        /// status reply instead of reaching the simulator.
        /// </summary>
        public override byte[] APDU(byte[] apdu)
        {
            FormMain.engineeringLog.CardSend(apdu);
            byte[] response;
            if (card != null && apdu.Length > 4)
                response = card.CardResponse(apdu);
            else
            {
                response = new byte[2];
                response[0] = 0x69;
                response[1] = 0x85;
            }

            FormMain.engineeringLog.CardReceive(response);
            return response;
        }

        public override string GetReaderModel()
        {
            return "Card Simulator : " + lastSimFile;
        }

        CardSimulator card;
        VirtuaReader gui;
        bool magDataSent;
        string lastSimFile;
        bool contactless;
        string dongleNum;
   }
}
