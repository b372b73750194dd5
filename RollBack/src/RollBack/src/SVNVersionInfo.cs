/*
 * Exposes revision text pulled from a keyword-style string field.
 */
using System;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace RollBack.src
{
    class SVNVersionInfo
    {
        static private string m_revision = "$Rev: " + " $";
        static public string Revision
        {
            get
            {
                string[] s = m_revision.Split(' ');
                // Index 1 is the token right after "$Rev:" when the field is split on single
                // spaces.
                return s[1];
            }
            private set { }
        }
    }

}
