using System;
using System.Windows.Forms;

using System.Linq;
using System.Text.RegularExpressions;

namespace CPTester
{
    // swipe reader class allows for a keyboard based card reader to be used such as MSR206
    // NOTE: this reader ignores window cardinsert ID parameter
    class SwipeReader : CPTester.CCardReader
    {
        /// <summary>
        /// Track 1, track 2 and track 3 text, in that order. "Blank" marks a track that has not
        /// been read.
        /// </summary>
        string[] opData;
        /// <summary>
        /// Counts polls, not time. Assembly decrements it per fetched chunk, and ms_DataRead
        /// decrements it per status poll.
        /// </summary>
        int countDown;
        
        enum swipeState
        {
            ms_Dormant,            // default state
            ms_Active,             // ready to read data
            ms_Receiving,          // first part of data has been sent
            ms_DataAvailable,      // all data available for transfer
            ms_DataRead,           // data has been fetched, pause before reset
        }

        swipeState machineState;
        /// <summary>
        /// Both timeouts are read only here, so values saved in the setup dialog apply only to a
        /// newly created reader.
        /// </summary>
        int timeoutInput;      // Time before card considered no present (if not tclEnabled)
        int timeoutWait;       // Time after card data read to return to ms_Active from ms_DataRead (if not tclEnabled)

        public SwipeReader()
        {
            rdrType = SupportedReaders.SwipeReader;
            machineState = swipeState.ms_Dormant;
            timeoutInput = FormMain.mGenSetAccess.GetConfigInt("GENERAL", "KB1", 4);
            timeoutWait = FormMain.mGenSetAccess.GetConfigInt("GENERAL", "KB2", 8);
        }

        override public bool Initialise(string info)
        {
            usesKeyboardInput = true;                           // as it's a kb emulator device, hide window
            m_bActive = true;
            opData = new[] { "Blank", "Blank", "Blank" };       // reset track strings
            countDown = timeoutInput;                           // allow countDown to reset timeout
            machineState = swipeState.ms_Active;                // new state for reader class
            return true;
        }

        override public ReaderCaps GetReaderCaps()
        {
            ReaderCaps rc = (ReaderCaps.RC_ENTRY_PORT |         // implicit check to see if can be PlayerTracking
                            ReaderCaps.RC_HAS_STACKER |         // eases retrieval of data
                            ReaderCaps.RC_MAG_STRIPE);
            return rc;
        }

        override public ReaderStatus GetReaderStatus()
        {
            switch (machineState)
            {
            // Only ms_Active consumes keyboard data. In ms_Dormant and ms_Receiving the status
            // falls through to RS_NoCard.
            case swipeState.ms_Active:                              // if we haven't started getting data, check if there
                if (AssembleTrackData())                            // is data available and resolve to status
                {
                    machineState = swipeState.ms_DataAvailable;     // move to next test cycle, tmrRdrPoll_Tick can poll
                    return ReaderStatus.RS_CardPresent;             // report to tmrRdrPoll_Tick()
                }
                break;

            case swipeState.ms_DataAvailable:                       // just pass status through again, there is
                return ReaderStatus.RS_CardPresent;                 // no further input processing to resolve

            
            case swipeState.ms_DataRead:
                // Card stays reported present during the wait so a single swipe is not seen as
                // removed and reinserted. Then the buffer and tracks reset for the next swipe.
                if (--countDown < 1)                                // count down
                {
                    FormMain.currentInstance.ClearSwipeBuffer();    // kb buffer safe to clear
                    ClearOpData();
                    machineState = swipeState.ms_Active;            // assume reader is restarted
                }
                return ReaderStatus.RS_CardPresent;                 // return good status for anther swipe
            }

            return ReaderStatus.RS_NoCard;                          // return none of the above states
        }

        /// <summary>
        /// Returns true once both tracks hold more than ten characters, or once one track does and
        /// countDown has run out. The "Blank" placeholder has 5 characters, so it never counts.
        /// </summary>
        private bool AssembleTrackData()
        {
            // get available data from hook class
            // note: if data has been added to opData previously then partial data read is returned
            string raw = FormMain.currentInstance.FetchSwipeData();
         
            while (raw.Length > 0)
            {
                --countDown;
                
                // trackOne looks like this:- %B6000000999999990^DOE/JANE ((M=YB=SP=S;AC?
                int t1Start = -1, t1End = -1;
                int indx = raw.IndexOfAny(new char[] { '%', '\"', '&' });
                if (indx >= 0)
                {
                    int tIndx = raw.IndexOf('?', indx);   // ignore the ?
                    // No '?' after the sentinel makes IndexOf return -1. The end is then the last
                    // character, which is excluded from the copy.
                    if(tIndx<indx)                  // overrun
                        tIndx = raw.Length-1;
                    if (((tIndx - indx) > 1) &&
                        (raw.Substring(indx + 1, tIndx - indx - 1).Contains('^')))   // range must be greater than one & must contain PAN delim
                    {
                        opData[0] = raw.Substring(indx + 1, tIndx - indx - 1);
                        t1Start = indx;
                        t1End = tIndx;
                    }
                }

                // Checked after each track so that a complete swipe returns without fetching more
                // chunks.
                if (opData[0].Length > 10 && opData[1].Length > 10)                 // we have got enough data, so onward
                    return true;

                // trackTwo looks like this:- ;600000099999999=120620100000000?%
                indx = raw.IndexOfAny(new char[] { ';', '+' });
                if (indx > t1Start && indx < t1End)   // sentinel lies inside track one, look after it
                    indx = raw.IndexOfAny(new char[] { ';', '+' }, t1End);
                if (indx >= 0)
                {
                    int tIndx = raw.IndexOf('?', indx);   // ignore the ?
                    if (tIndx < indx)                 // overrun
                        tIndx = raw.Length - 1;
                    // A sentinel immediately followed by '?' gives an empty substring, which fails
                    // the '=' test, so the track stays unchanged.
                    if (((tIndx - indx) > 0) &&
                        raw.Substring(indx + 1, tIndx - indx - 1).Contains('='))
                    {
                        opData[1] = raw.Substring(indx + 1, tIndx - indx - 1);
                    }
                }

                if (opData[0].Length > 10 && opData[1].Length > 10)                 // we have got enough data, so onward
                    return true;

                // Tracks found in earlier chunks are kept. A later chunk only overwrites the track
                // it contains.
                raw = FormMain.currentInstance.FetchSwipeData();                    // get next collection
            }

            // Partial-data timeout: a single track is accepted only after countDown reaches zero.
            if ((opData[0].Length > 10) || (opData[1].Length > 10))                 // got some data
                if (countDown < 1)                                                  // and count down has timed out
                    return true;
                                                                        
            return false;                                                            // still no data
        }

        void ClearOpData()
        {
            opData[0] = opData[1] = opData[2] = "Blank";
            // Restarts the input timeout for the next swipe.
            countDown = timeoutInput;
        }

        override public void Eject()
        {
            // Buffer is cleared before the tracks so stale keystrokes are not reassembled on the
            // next poll.
            FormMain.currentInstance.ClearSwipeBuffer();
            ClearOpData();
        }

        override public string GetMagStripeData()
        {
            // Moves to ms_DataRead once per swipe, so repeated reads return the same data without
            // retriggering a card-present cycle.
            if (machineState == swipeState.ms_DataAvailable)
            {
                machineState = swipeState.ms_DataRead;              // not setting this here, means that double calls
                countDown = timeoutWait;                            // will repeatedly return data, not useful
            }
            // '@'-joined tracks 1, 2 and 3, e.g. "B6000...^DOE/JANE...@6000...=1206...@Blank".
            return (opData[0] + '@' + opData[1] + '@' + opData[2]);                
        }

        override public void SetCurrent(bool current)
        {
            m_bCurrent = current;
            FormMain.currentInstance.usingSwipeReader = current;
            // Deselecting parks the reader in ms_Dormant, where GetReaderStatus always reports
            // RS_NoCard.
            machineState = current ? swipeState.ms_Active : swipeState.ms_Dormant;
        }

        override public string GetReaderInfo()             // for the status bar description 
        {
            return "Keyboard Emulation Input Device";      
        }

        override public DialogResult Properties()
        {
            // Polling is held off while the modal dialog is open. It is resumed after, whatever
            // the dialog result.
            FormMain.currentInstance.suspendReaderPolling = true;          // suspend other polling

            FormSwipeSetup formRdrPortSetup = new FormSwipeSetup();
            formRdrPortSetup.ShowDialog();

            FormMain.currentInstance.suspendReaderPolling = false;         // start polling again
            // Always Cancel, even when OK saved new settings.
            return DialogResult.Cancel;
        }


        /// <summary>
        /// Edits KB1 (no-data poll count, default 4) and KB2 (post-read wait count, default 8) in
        /// the GENERAL section.
        /// </summary>
        public class FormSwipeSetup : Form
        {
            private System.ComponentModel.IContainer components;
            private System.Windows.Forms.Button buttonOK;
            private System.Windows.Forms.Button buttonCancel;
            private System.Windows.Forms.TextBox textBoxDelayNoData;
            private System.Windows.Forms.Label labelNoData;
            private System.Windows.Forms.TextBox textBoxDelayAfter;
            private System.Windows.Forms.Label labelAfter;

            protected override void Dispose(bool disposing)
            {
                if (disposing && (components != null))
                {
                    components.Dispose();
                }
                base.Dispose(disposing);
            }

            public FormSwipeSetup()
            {
                this.buttonOK = new System.Windows.Forms.Button();
                this.buttonCancel = new System.Windows.Forms.Button();
                this.textBoxDelayNoData = new System.Windows.Forms.TextBox();
                this.labelNoData = new System.Windows.Forms.Label();
                this.textBoxDelayAfter = new System.Windows.Forms.TextBox();
                this.labelAfter = new System.Windows.Forms.Label();
                this.SuspendLayout();
                // 
                // buttonOK
                // 
                this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
                this.buttonOK.Location = new System.Drawing.Point(12, 120);
                this.buttonOK.Name = "buttonOK";
                this.buttonOK.Size = new System.Drawing.Size(75, 23);
                this.buttonOK.TabIndex = 0;
                this.buttonOK.Text = "OK";
                this.buttonOK.UseVisualStyleBackColor = true;
                this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
                // 
                // buttonCancel
                // 
                this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
                this.buttonCancel.Location = new System.Drawing.Point(188, 120);
                this.buttonCancel.Name = "buttonCancel";
                this.buttonCancel.Size = new System.Drawing.Size(75, 23);
                this.buttonCancel.TabIndex = 1;
                this.buttonCancel.Text = "Cancel";
                this.buttonCancel.UseVisualStyleBackColor = true;
                // 
                // textBoxDelayNoData
                // 
                this.textBoxDelayNoData.Location = new System.Drawing.Point(200, 13);
                this.textBoxDelayNoData.Name = "textBoxPort";
                this.textBoxDelayNoData.Size = new System.Drawing.Size(46, 20);
                this.textBoxDelayNoData.TabIndex = 1;
                // Shows the stored value, falling back to the same defaults used by the
                // SwipeReader constructor.
                this.textBoxDelayNoData.Text = FormMain.mGenSetAccess.GetConfigInt("GENERAL", "KB1", 4).ToString();
                this.textBoxDelayNoData.Enabled = true;
                // 
                // labelNoData
                // 
                this.labelNoData.AutoSize = true;
                this.labelNoData.Location = new System.Drawing.Point(12, 13);
                this.labelNoData.Name = "labelNoData";
                this.labelNoData.Size = new System.Drawing.Size(35, 13);
                this.labelNoData.TabIndex = 3;
                this.labelNoData.Text = "Delay for No Data Timeout";
                // 
                // textBoxDelayAfter
                // 
                this.textBoxDelayAfter.Location = new System.Drawing.Point(200, 38);
                this.textBoxDelayAfter.Name = "textBoxAfter";
                this.textBoxDelayAfter.Size = new System.Drawing.Size(46, 20);
                this.textBoxDelayAfter.TabIndex = 6;
                this.textBoxDelayAfter.Text = FormMain.mGenSetAccess.GetConfigInt("GENERAL", "KB2", 8).ToString();
                this.textBoxDelayAfter.Enabled = true;
                // 
                // labelAfter
                // 
                this.labelAfter.AutoSize = true;
                this.labelAfter.Location = new System.Drawing.Point(12, 38);
                this.labelAfter.Name = "labelAfter";
                this.labelAfter.Size = new System.Drawing.Size(35, 13);
                this.labelAfter.TabIndex = 7;
                this.labelAfter.Text = "Delay After Data Capture";
                // 
                // FormSwipeSetup
                // 
                this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
                this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
                this.ClientSize = new System.Drawing.Size(275, 125);
                this.Controls.Add(this.labelNoData);
                this.Controls.Add(this.textBoxDelayNoData);
                this.Controls.Add(this.labelAfter);
                this.Controls.Add(this.textBoxDelayAfter);
                this.Controls.Add(this.buttonCancel);
                this.Controls.Add(this.buttonOK);
                this.MaximizeBox = false;
                this.MaximumSize = new System.Drawing.Size(283, 175);
                this.MinimizeBox = false;
                this.MinimumSize = new System.Drawing.Size(283, 175);
                this.Name = "FormSwipeSetup";
                this.ShowIcon = false;
                this.ShowInTaskbar = false;
                this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
                this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
                this.Text = "Keyboard Emulation Reader Setup";
                this.ResumeLayout(false);
                this.PerformLayout();
            }

            private void buttonOK_Click(object sender, EventArgs e)
            {
                // Saved as typed, with no numeric check. A non-numeric value is left to
                // GetConfigInt's handling on the next read.
                FormMain.mGenSetAccess.SetConfigString("GENERAL", "KB1", textBoxDelayNoData.Text, false);
                FormMain.mGenSetAccess.SetConfigString("GENERAL", "KB2", textBoxDelayAfter.Text, true);
                this.DialogResult = DialogResult.OK;
            }
        }
    }
}
