// Stand-in for Aspose.Email, which needs a paid licence and is not used here: only the members
// that the window calls, handed on to MimeKit, which does the parsing.
using System;

namespace Aspose.Email
{
    public class MailMessage
    {
        internal MimeKit.MimeMessage Mime { get; private set; }

        public DateTime Date => Mime.Date.LocalDateTime;

        /// <summary>
        /// Reads MIME only; Aspose's Load also reads MSG files.
        /// </summary>
        public static MailMessage Load(string path)
        {
            return new MailMessage { Mime = MimeKit.MimeMessage.Load(path) };
        }
    }
}

namespace Aspose.Email.Mapi
{
    public class MapiMessage
    {
        public string Subject { get; private set; }

        public static MapiMessage FromMailMessage(MailMessage mail)
        {
            return new MapiMessage { Subject = mail.Mime.Subject ?? "" };
        }
    }
}

namespace Aspose.Email.Storage.Pst
{
    // Named only as the types of the window's fields.
    public class PersonalStorage
    {
    }

    public class FolderInfo
    {
    }
}
