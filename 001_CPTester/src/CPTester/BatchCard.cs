/*
 * Keeps the ordered test history for one card id and writes it as a card element of the batch XML;
 * a card counts as failed only when it has tests and none of them passed.
 */
using System;
using System.Collections.Generic;
using System.Security;

namespace CPTester
{
    public class BatchCard
    {
        /// <summary>
        /// One attempt on the card; saveFile is null when no copy of the card was stored, and when
        /// holds a display-formatted time string.
        /// </summary>
        public struct Test
        {
            public bool failed;
            public string saveFile;
            public string user;
            public string when;
        }
        public List<Test> testList;

	    public string id;

	    //
	    // Constructor
	    //
	    public BatchCard(string ident)
	    {
	        testList = new List<Test>(2);
	        id = ident;
        }

	    public bool Failed()
	    {
		//
		// Run the list of tests in order.  The first pass is the result.
		// If no tests exist, it hasn't failed yet.
		//
		    bool foundPass = false;

            if (testList.Count == 0) return false;

		    for (int i = 0; i < testList.Count; i++)
		    {
			    if (!testList[i].failed) 
			    {
				    foundPass = true;
                    break;
			    }
		    }

		    return (!foundPass);
	    }

	    public void RecordTest(bool failure, string savedAs) 
	    {
		    Test t = new Test();

		    t.failed = failure;
		    t.saveFile = savedAs;
		    // Live recording stamps the logged-in user and the current time in the short general
		    // format; the second overload takes stored values when LoadBatchData rebuilds a card.
		    t.user = FormMain.userlogin.GetCurrentUser();
		    t.when = DateTime.Now.ToString("g");

		    testList.Add(t);
	    }

	    public void RecordTest(bool failure, string savedAs, string who, string tt) 
	    {
		    Test t = new Test();

		    t.failed = failure;
		    t.saveFile = savedAs;
		    t.user = who;
		    t.when = tt;

		    testList.Add(t);
	    }

	    public void WriteXML(EncryptFileStream op)
	    {
		    op.WriteLine("  <card id=\"" + SecurityElement.Escape(id) + "\">");
            foreach (Test t in testList)
            {
			    // The user, when and saveFile values are written with XML escaping.
			    op.Write("  <test result=\"" + (t.failed ? "Fail" : "Pass") + "\" ");
			    op.Write("user=\"" + SecurityElement.Escape(t.user) + "\" when=\"" + SecurityElement.Escape(t.when) + "\">");
			    // A null saveFile leaves the element empty, which LoadBatchData turns back into
			    // null.
			    if (t.saveFile != null)
				    op.Write(SecurityElement.Escape(t.saveFile));
			    op.WriteLine("</test>");
		    }
		    op.WriteLine("  </card>");
	    }

    }
}
