/*
 * Writes into one mailbox through EWS, with the mailbox address fixed at construction.
 * InitFolderPathID resolves or creates a folder path and returns a folder whose Id the caller
 * passes to ImportMailItems for each .eml file. Neither method throws: failures come back as null
 * or as an "Error -- " string.
 */
using Microsoft.Exchange.WebServices.Data;
using System;
using System.IO;
using System.Linq;

namespace vsoftware_comman_api
{
    // The folders and messages of one Office 365 mailbox, over Exchange Web Services.
    public class O365_Lib
    {
        /// <summary>
        /// These are the delivery time and message flags MAPI tags. Setting them before the first
        /// save makes an imported message show its original date instead of the import time.
        /// </summary>
        static readonly ExtendedPropertyDefinition PidTagMessageDeliveryTime = new ExtendedPropertyDefinition(0x0E06, MapiPropertyType.SystemTime);
        static readonly ExtendedPropertyDefinition PidTagMessageFlags = new ExtendedPropertyDefinition(0x0E07, MapiPropertyType.Integer);
        /// <summary>
        /// A flags value of 1 has only the read bit set. Because the unsent bit is not set, the
        /// item is stored as a received message rather than a draft.
        /// </summary>
        const int MSGFLAG_READ = 0x0001;

        readonly string mailbox;

        public ExchangeService exservices { get; set; }
        public Folder EWS_CurrentFolder { get; set; }

        public O365_Lib(ExchangeService exservices, AccessParameters access_paramiter, string mailbox)
        {
            this.exservices = exservices;
            this.mailbox = mailbox;
        }

        // Finds, or else creates, each folder of the path under the mailbox's message folder root
        // and returns the last one; null when the service fails.
        public Folder InitFolderPathID(string path, string folderClass)
        {
            try
            {
                // The path is resolved from the given mailbox's message folder root, not from the
                // signed-in user's own root.
                FolderId parentId = new FolderId(WellKnownFolderName.MsgFolderRoot, new Mailbox(mailbox));
                Folder folder = null;
                // Both separators are accepted and empty segments are dropped: "Inbox\2020//Jan"
                // gives Inbox, 2020, Jan. An empty path runs no iterations and returns null.
                foreach (string name in path.Split(new[] { '\\', '/' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Only the direct children of the current level are searched, matched by
                    // display name ignoring case, and the first match wins. A page size of
                    // int.MaxValue fetches all of them in one call.
                    folder = exservices.FindFolders(parentId, new FolderView(int.MaxValue))
                        .FirstOrDefault(f => string.Equals(f.DisplayName, name, StringComparison.OrdinalIgnoreCase));
                    if (folder == null)
                    {
                        folder = new Folder(exservices);
                        folder.DisplayName = name;
                        // A folder class that is null or empty falls back to "IPF.Note", the class
                        // of ordinary mail folders.
                        folder.FolderClass = string.IsNullOrEmpty(folderClass) ? "IPF.Note" : folderClass;
                        folder.Save(parentId);
                    }
                    // The found or new folder becomes the parent for the next segment, which is
                    // how each level is created under the one before it.
                    parentId = folder.Id;
                }
                return folder;
            }
            catch
            {
                return null;
            }
        }

        // Saves the .eml file as a read, sent message delivered at the given date.
        public string ImportMailItems(FolderId folderId, string file, DateTime date)
        {
            try
            {
                EmailMessage message = new EmailMessage(exservices);
                // The whole file is read into memory and sent as the message's MIME content with a
                // UTF-8 character set.
                message.MimeContent = new MimeContent("UTF-8", File.ReadAllBytes(file));
                message.SetExtendedProperty(PidTagMessageDeliveryTime, date);
                message.SetExtendedProperty(PidTagMessageFlags, MSGFLAG_READ);
                message.Save(folderId);
                return "Success";
            }
            catch (Exception ex)
            {
                // The caller tells success from failure only by comparing this string with
                // "Success".
                return "Error -- " + ex.Message;
            }
        }
    }
}
