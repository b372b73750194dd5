/*
 * Keeps the configured email accounts and SMTP servers, saves them as two XML files and loads them
 * back once into a static cache. Saving encrypts each account password in place with Crypto only
 * while serializing, then puts the plain text back. Loading reads both files, adds default SMTP
 * entries for three public mail services and decrypts the passwords. SendEmail looks up an account
 * by id, finds its SMTP server through the key stored on the account, and sends through Mailer.
 * All static save and load work is serialized by locking the type.
 */
using System;
using System.Collections.Generic;
using RollbackLib.src.utils;
using System.IO;
using log4net;

namespace RollBackLib.src.core {
    public class EmailAndSmtpTable { 
        /// <summary>
        /// Both paths must be set before save or load touches disk; while either is null, save only
        /// updates the cache and load reads nothing.
        /// </summary>
        public static String m_EmailTableFile;
        public static String m_SmtpTableFile;

        public EmailTable m_emailTable = new EmailTable();
        public SMTPTable m_smtpTable = new SMTPTable();

        private static readonly ILog log = LogManager.GetLogger(typeof(EmailAndSmtpTable));
        /// <summary>
        /// The key passed to Crypto both when encrypting on save and when decrypting on load, so
        /// saved entries can only be read back with the same key.
        /// </summary>
        private static String password = "ENCRYPTION_PASSWORD_PLACEHOLDER";
        public static String gmailHost = "smtp.gmail.com";
        public static int gmailPort = 587;
        /// <summary>
        /// Built as host + ":" + port, for example "smtp.gmail.com:587"; addPopularSmtpEntries
        /// looks this up with getById to tell whether the default entry is already there.
        /// </summary>
        public static String gmailSmtpKey = gmailHost + ":" + gmailPort;

        public static String yahooHost = "smtp.mail.yahoo.com";
        public static int yahooPort = 25;
        public static String yahooSmtpKey = yahooHost + ":" + yahooPort;

        public static String hotmailHost = "smtp.live.com";
        public static int hotmailPort = 25;
        public static String hotmailSmtpKey = hotmailHost + ":" + hotmailPort;

        /// <summary>
        /// Set by the first load and by save(EmailAndSmtpTable); once set, load returns it without
        /// reading the files again.
        /// </summary>
        private static EmailAndSmtpTable  m_cachedEmailAndSmtpTable = null;



        /// <summary>
        /// Writes both tables and makes o the cached instance, so later load calls return o itself.
        /// </summary>
        public static void save(EmailAndSmtpTable o) {
            
            lock (typeof(EmailAndSmtpTable)) {
                if (m_EmailTableFile != null && m_SmtpTableFile != null) {
                    // Passwords are encrypted in place only for serialization and restored right
                    // after, even when writing fails, so the in-memory entries keep plain text.
                    Crypto crypto = new Crypto(password);
                    foreach (EmailEntry emailEntry in o.m_emailTable.m_EmailList) {
                        String encrypted = crypto.Encrypt(emailEntry.m_Password);
                        emailEntry.setEncryptedPassword(encrypted);
                    }
                    try {
                        XMLUtils.SaveObjectToXML(m_EmailTableFile , o.m_emailTable);
                        XMLUtils.SaveObjectToXML(m_SmtpTableFile , o.m_smtpTable);
                    }
                    finally {
                        foreach (EmailEntry emailEntry in o.m_emailTable.m_EmailList) {
                            emailEntry.restoreUnEncryptedPassword();
                        }
                    }
                    
                }
                m_cachedEmailAndSmtpTable = o;
            }
        }

        /// <summary>
        /// Writes only the email file and leaves the SMTP file on disk as it was; the cached email
        /// table is replaced only if a cache already exists.
        /// </summary>
        public static void save(EmailTable emailTable) {

            lock (typeof(EmailAndSmtpTable)) {
                if (m_EmailTableFile != null) {
                    Crypto crypto = new Crypto(password);
                    foreach (EmailEntry emailEntry in emailTable.m_EmailList) {
                        String encrypted = crypto.Encrypt(emailEntry.m_Password);
                        emailEntry.setEncryptedPassword(encrypted);
                    }
                    try {
                        XMLUtils.SaveObjectToXML(m_EmailTableFile, emailTable);
                    }
                    finally {
                        foreach (EmailEntry emailEntry in emailTable.m_EmailList) {
                            emailEntry.restoreUnEncryptedPassword();
                        }
                    }

                }
                if (m_cachedEmailAndSmtpTable != null) {
                    m_cachedEmailAndSmtpTable.m_emailTable = emailTable;
                }
            }
        }

        public static EmailAndSmtpTable load() {
            lock (typeof(EmailAndSmtpTable)) {
                EmailAndSmtpTable o = new EmailAndSmtpTable();
                // The files are read only when nothing is cached yet; otherwise the cached object
                // is returned as it is, and with no cache and no paths the result is null.
                if (m_cachedEmailAndSmtpTable == null &&
                    m_EmailTableFile != null && m_SmtpTableFile != null) {
                    if (File.Exists(m_EmailTableFile)) {
                        // A missing file leaves the empty table made by the constructor.
                        o.m_emailTable = (EmailTable)XMLUtils.DeSerializeFromXML(m_EmailTableFile, typeof(EmailTable));
                    }
                    if (File.Exists(m_SmtpTableFile)) {
                        o.m_smtpTable = (SMTPTable)XMLUtils.DeSerializeFromXML(m_SmtpTableFile, typeof(SMTPTable));
                    }
                    // This also stores o as the cache, so the value returned below is o, and the
                    // decryption below changes that cached object.
                    addPopularSmtpEntries(o);
                    // A Decrypt failure stops the loop: entries before it are plain text, the rest
                    // stay encrypted, and only a warning is logged.
                    try {
                        Crypto crypto = new Crypto(password);
                        foreach (EmailEntry emailEntry in o.m_emailTable.m_EmailList) {
                            String decrypted = crypto.Decrypt(emailEntry.m_Password);
                            emailEntry.m_Password = decrypted;
                        } 
                    }
                    catch (System.Exception e) {
                        log.Warn("Error decrpting the email passwords", e);
                    }
                }
                return m_cachedEmailAndSmtpTable;
            }
        }
        private static void addPopularSmtpEntries(EmailAndSmtpTable emailAndSmtpDetails) {
            lock (emailAndSmtpDetails) {
                // Each default is added only when no entry with that host:port key exists, so
                // loaded entries keep their own settings.
                if (emailAndSmtpDetails.m_smtpTable.getById(EmailAndSmtpTable.gmailSmtpKey) == null) {
                    SMTPEntry s = new SMTPEntry(gmailHost, "" + gmailPort, "true");
                    emailAndSmtpDetails.addSMTPEntry(s);
                }
                if (emailAndSmtpDetails.m_smtpTable.getById(EmailAndSmtpTable.yahooSmtpKey) == null) {
                    SMTPEntry s = new SMTPEntry(yahooHost, ""+yahooPort , "false");
                    emailAndSmtpDetails.addSMTPEntry(s);
                }
                if (emailAndSmtpDetails.m_smtpTable.getById(EmailAndSmtpTable.hotmailSmtpKey) == null) {
                    SMTPEntry s = new SMTPEntry(hotmailHost, "" + hotmailPort, "true");
                    emailAndSmtpDetails.addSMTPEntry(s);
                }
                m_cachedEmailAndSmtpTable = emailAndSmtpDetails;
            }
        }

        public void addSMTPEntry(SMTPEntry smtp) {
            lock (this) { 
                SMTPEntry e = findSMTPData(smtp);
                // An entry whose key matches an existing one, ignoring case, is dropped without an
                // error.
                if (e == null) {
                    this.m_smtpTable.m_smtpList.Add(smtp);
                }
            }
        }
        public void addEmailEntry(EmailEntry email) {
            lock (this) {
                EmailEntry e = findEmailData(email);
                // The same rule applies to email accounts, keyed by email id.
                if (e == null) {
                    m_emailTable.m_EmailList.Add(email);
                }
            }
        }
        private SMTPEntry findSMTPData(SMTPEntry smtpData) {
            SMTPEntry found = null;
            // Returns null for a null argument or when no key matches; the comparison ignores
            // case.
            if (smtpData != null) {
                string key1 = smtpData.getKey();

                foreach (SMTPEntry sd in m_smtpTable.m_smtpList) {
                    String key2 = sd.getKey();
                    if (key1.Equals(key2, StringComparison.InvariantCultureIgnoreCase)) {
                        found = sd;
                        break;
                    }
                }
            }
            return found;
        }
        private EmailEntry findEmailData(EmailEntry emailData) {
            EmailEntry found = null;
            if (emailData != null) {
                string key1 = emailData.getKey();

                foreach (EmailEntry ed in m_emailTable.m_EmailList) {
                    String key2 = ed.getKey();
                    if (key1.Equals(key2, StringComparison.InvariantCultureIgnoreCase)) {
                        found = ed;
                        break;
                    }
                }
            }
            return found;
        }

        public static void SendEmail(String subject,String text,String reason,String emailId, String password) {
            EmailAndSmtpTable emailAndSmtp = EmailAndSmtpTable.load();
            EmailEntry e = emailAndSmtp.m_emailTable.getById(emailId);
            // Nothing is sent, and no error is raised, when the account id or its SMTP key is not
            // found.
            if (e != null) {
                SMTPEntry s = emailAndSmtp.m_smtpTable.getById(e.m_keyOfSmtpServerList);
                if (s != null) {
                    // Convert.ToInt16 throws on a port string that is not a number within the
                    // Int16 range.
                    int port = Convert.ToInt16(s.m_ServerPort);
                    Boolean useSSL = false;
                    // An m_useSSL value that is not "true" or "false", in any case, leaves useSSL
                    // false.
                    Boolean.TryParse(s.m_useSSL, out useSSL);
                    log.Info("sending email EmailId='" + e.m_EmailId + "' SMTP='" + s.getKey()+ "  SSL=" + useSSL + reason);
                    Mailer.sendEmail(s.m_ServerName, port, useSSL, e.m_EmailId, password, "notifications@mail.example", subject, text);
                }
            }
        }
        public static void SendEmail(String subject, String text, String reason, String emailId) {
            EmailAndSmtpTable emailAndSmtp = EmailAndSmtpTable.load();
            EmailEntry e = emailAndSmtp.m_emailTable.getById(emailId);
            if (e != null) {
                // Uses the account's stored password, which load has already decrypted.
                EmailAndSmtpTable.SendEmail(subject, text, reason, emailId, e.m_Password);
            }
        }
    }

    public class EmailEntry {

        public EmailEntry() { }
        public EmailEntry(String emailId, String password, String keyOfSmtpServerList) {
            this.m_EmailId = emailId;
            this.m_Password = password;
            this.m_keyOfSmtpServerList = keyOfSmtpServerList;
        }

        /// <summary>
        /// Holds the plain-text password between setEncryptedPassword and
        /// restoreUnEncryptedPassword.
        /// </summary>
        String m_unencryptedPassword = null;

        public String m_EmailId { get; set; }
        public String m_Password { get; set; }
        public String m_keyOfSmtpServerList { get; set; } // this is "SmtpHost:port:" id of the SMTP entry from the smtp list
        public bool m_Enabled { get; set; }
        
        internal String getKey() { return this.m_EmailId; }

        /// <summary>
        /// Calls must alternate with restoreUnEncryptedPassword; two calls in a row would store the
        /// encrypted text as the plain one.
        /// </summary>
        public void setEncryptedPassword(String encrypted) {
            this.m_unencryptedPassword = this.m_Password;
            this.m_Password = encrypted;
        }
        /// <summary>
        /// Because the field is cleared to "" after restoring, a second restore without a set in
        /// between replaces the password with "".
        /// </summary>
        public void restoreUnEncryptedPassword() { 
            this.m_Password = this.m_unencryptedPassword;
            this.m_unencryptedPassword = "";
        }
        private static readonly ILog log = LogManager.GetLogger(typeof(EmailEntry));

      
    }// End class EmailEntry

    public class EmailTable  {
        public List<EmailEntry> m_EmailList = new List<EmailEntry>();

        public EmailTable() { }

        /// <summary>
        /// Matches ignoring case and returns the first hit, or null when there is none.
        /// </summary>
        public EmailEntry getById(String emailId) {
            EmailEntry found = null;
            foreach (EmailEntry e in m_EmailList) {
                if (e.m_EmailId.Equals(emailId, StringComparison.InvariantCultureIgnoreCase)) { 
                    found = e;
                    break;
                }
            }
            return found;
        }

        
    } //End class EmailTable 
}
