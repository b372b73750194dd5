/*
 * Keeps SMTP server entries in a list and finds one by its "name:port" key. Each entry stores the
 * name, port and SSL flag as strings, and a lookup compares keys ignoring case and returns null
 * when none match.
 */
using System;
using System.Collections.Generic;

namespace RollBackLib.src.core
{
    public class SMTPEntry
    {
        public string m_ServerName { get; set; }
        public string m_ServerPort { get; set; }
        public string m_useSSL { get; set; }

        public string getKey ()
        {
            string key = m_ServerName + ":" + m_ServerPort;
            return key;
        }


        public SMTPEntry() {}

        public SMTPEntry (string serverName, string serverPort, string useSSL)
        {
            m_ServerName = serverName;
            m_ServerPort = serverPort;
            // Any casing of "true" becomes "True", and every other value becomes "False".
            m_useSSL = (useSSL.Equals("true", StringComparison.CurrentCultureIgnoreCase))? "True": "False";
        }
    }

    public class SMTPTable
    {
        public List<SMTPEntry> m_smtpList = new List<SMTPEntry>();

        public SMTPEntry getById(string p)
        {
            foreach (SMTPEntry e in m_smtpList)
            {
                // Returns the first match, since add never rejects duplicate keys.
                if (p.Equals(e.getKey (), StringComparison.InvariantCultureIgnoreCase))
                {
                    return e;
                }
            }

            return null;
        }

        internal void add(SMTPEntry e)
        {
            m_smtpList.Add(e);
        }
    }
}
