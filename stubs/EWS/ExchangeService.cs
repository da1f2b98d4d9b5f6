// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data), which is not served,
// and for Exchange Online behind it. Each mailbox is a folder named after its address under the
// folder that EWS_MAILBOX_ROOT names (else "ews-mailboxes" in the temp folder); a mail folder is
// a directory; a saved message is an .eml file of its MIME content, its file time the delivery
// time set on it. Only the members that the window and O365_Lib call.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum WellKnownFolderName { MsgFolderRoot }

    public enum MapiPropertyType { Integer, SystemTime }

    public abstract class ExchangeCredentials
    {
    }

    public class OAuthCredentials : ExchangeCredentials
    {
        public OAuthCredentials(string token) { Token = token; }

        internal string Token { get; }
    }

    public class Mailbox
    {
        public Mailbox(string address) { Address = address; }

        public string Address { get; }
    }

    public class FolderId
    {
        /// <summary>
        /// The well-known folder name is ignored here, so this id means the mailbox's own
        /// directory. In EWS the id names that particular distinguished folder of the mailbox.
        /// </summary>
        public FolderId(WellKnownFolderName folderName, Mailbox mailbox) { Mailbox = mailbox; }

        internal FolderId(string uniqueId) { UniqueId = uniqueId; }

        public string UniqueId { get; }

        public Mailbox Mailbox { get; }
    }

    public class FolderView
    {
        public FolderView(int pageSize) { PageSize = pageSize; }

        public int PageSize { get; }
    }

    public class ServiceRequestException : Exception
    {
        public ServiceRequestException(string message) : base(message) { }
    }

    public class ServiceResponseException : Exception
    {
        public ServiceResponseException(string message) : base(message) { }
    }

    public class ExtendedPropertyDefinition
    {
        /// <summary>
        /// The MAPI type is discarded here; EWS uses it to send the value in the property's type.
        /// </summary>
        public ExtendedPropertyDefinition(int tag, MapiPropertyType type) { Tag = tag; }

        public int Tag { get; }
    }

    public class MimeContent
    {
        public MimeContent(string characterSet, byte[] content) { Content = content; }

        public byte[] Content { get; }
    }

    public class ExchangeService
    {
        public Uri Url { get; set; }
        public ExchangeCredentials Credentials { get; set; }
        public IDictionary<string, string> HttpHeaders { get; } = new Dictionary<string, string>();
        public int Timeout { get; set; } = 100000;

        public FindFoldersResults FindFolders(WellKnownFolderName folderName, FolderView view)
        {
            return FindFolders(new FolderId(folderName, null), view);
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view)
        {
            var results = new FindFoldersResults();
            foreach (string path in Directory.GetDirectories(FolderPath(parentFolderId)).Take(view.PageSize))
            {
                results.Folders.Add(new Folder(this) { Id = new FolderId(path), DisplayName = Path.GetFileName(path) });
            }
            return results;
        }

        // Answers each call as the service does: 401 without a token, else the folder's directory.
        internal string FolderPath(FolderId folderId)
        {
            if (string.IsNullOrEmpty((Credentials as OAuthCredentials)?.Token))
            {
                throw new ServiceRequestException("The request failed. The remote server returned an error: (401) Unauthorized.");
            }
            if (folderId.UniqueId != null)
            {
                if (!Directory.Exists(folderId.UniqueId))
                {
                    throw new ServiceResponseException("The specified folder could not be found in the store.");
                }
                return folderId.UniqueId;
            }
            string address = folderId.Mailbox?.Address ?? HttpHeaders["X-AnchorMailbox"];
            string root = Environment.GetEnvironmentVariable("EWS_MAILBOX_ROOT") ?? Path.Combine(Path.GetTempPath(), "ews-mailboxes");
            return Directory.CreateDirectory(Path.Combine(root, address)).FullName;
        }
    }

    public class FindFoldersResults : IEnumerable<Folder>
    {
        public List<Folder> Folders { get; } = new List<Folder>();

        public IEnumerator<Folder> GetEnumerator() => Folders.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Folder
    {
        readonly ExchangeService service;

        public Folder(ExchangeService service) { this.service = service; }

        public FolderId Id { get; internal set; }
        public string DisplayName { get; set; }
        public string FolderClass { get; set; }

        public void Save(FolderId parentFolderId)
        {
            string path = Path.Combine(service.FolderPath(parentFolderId), DisplayName);
            if (Directory.Exists(path))
            {
                throw new ServiceResponseException("A folder with the specified name already exists.");
            }
            Id = new FolderId(Directory.CreateDirectory(path).FullName);
        }
    }

    public class EmailMessage
    {
        const int PidTagMessageDeliveryTime = 0x0E06;
        readonly ExchangeService service;
        readonly Dictionary<int, object> extendedProperties = new Dictionary<int, object>();

        public EmailMessage(ExchangeService service) { this.service = service; }

        public MimeContent MimeContent { get; set; }

        public void SetExtendedProperty(ExtendedPropertyDefinition definition, object value)
        {
            extendedProperties[definition.Tag] = value;
        }

        public void Save(FolderId parentFolderId)
        {
            string path = Path.Combine(service.FolderPath(parentFolderId), Guid.NewGuid().ToString("N") + ".eml");
            File.WriteAllBytes(path, MimeContent.Content);
            // Only the delivery time has an effect here, as the file's write time, and the message
            // flags are dropped. EWS saves every set property with the item.
            if (extendedProperties.TryGetValue(PidTagMessageDeliveryTime, out object deliveryTime))
            {
                File.SetLastWriteTime(path, (DateTime)deliveryTime);
            }
        }
    }
}
