/*
 * Collects recipients and attachments in two lists, then SendMailPopup copies them into unmanaged
 * arrays of MAPI structures, points a message at those arrays and opens the mail window through
 * MAPISendMail. The unmanaged memory is released in a finally block whatever the call returns. The
 * lists are never cleared, so a second call includes everything added before.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace LicenseManagementUtility.Utils
{
    /// <summary>
    /// Opens the default mail program's new-message window through Simple MAPI (MAPI32.DLL on
    /// Windows), with the recipients and attachments added before. SendMailPopup returns the MAPI
    /// code: 0 success, 1 cancelled by the user, anything larger a failure.
    /// </summary>
    public class Mapi
    {
        /// <summary>
        /// Simple MAPI flags: MapiLogonUI allows a logon prompt when no session exists, and
        /// MapiDialog shows the message for the user to edit and send. MapiTo marks a recipient as
        /// a To recipient.
        /// </summary>
        private const int MapiLogonUI = 0x1;
        private const int MapiDialog = 0x8;
        private const int MapiTo = 1;

        private readonly List<string> recipients = new List<string>();
        private readonly List<string> attachments = new List<string>();

        public void AddRecipientTo(string email)
        {
            recipients.Add(email);
        }

        public void AddAttachment(string path)
        {
            attachments.Add(path);
        }

        public int SendMailPopup(string subject, string body)
        {
            var message = new MapiMessage { Subject = subject, NoteText = body };
            // These sizes are the stride of each packed array: element i sits at the base pointer
            // plus i times the size.
            int recipSize = Marshal.SizeOf(typeof(MapiRecipDesc));
            int fileSize = Marshal.SizeOf(typeof(MapiFileDesc));
            message.Recips = Marshal.AllocHGlobal(recipSize * recipients.Count);
            // With no attachments the pointer stays zero, which MAPI accepts together with a
            // FileCount of 0.
            message.Files = attachments.Count == 0 ? IntPtr.Zero : Marshal.AllocHGlobal(fileSize * attachments.Count);
            try
            {
                for (int i = 0; i < recipients.Count; i++)
                {
                    // The SMTP: prefix gives MAPI a full address, so it need not resolve the name
                    // in an address book.
                    var recip = new MapiRecipDesc { RecipClass = MapiTo, Name = recipients[i], Address = "SMTP:" + recipients[i] };
                    Marshal.StructureToPtr(recip, message.Recips + i * recipSize, false);
                }

                for (int i = 0; i < attachments.Count; i++)
                {
                    // A Position of -1 keeps the attachment out of the body text.
                    var file = new MapiFileDesc { Position = -1, PathName = attachments[i], FileName = Path.GetFileName(attachments[i]) };
                    Marshal.StructureToPtr(file, message.Files + i * fileSize, false);
                }

                // The counts are set only after every structure is written, and the finally block
                // uses them to know how many structures to destroy.
                message.RecipCount = recipients.Count;
                message.FileCount = attachments.Count;
                return MAPISendMail(IntPtr.Zero, IntPtr.Zero, message, MapiLogonUI | MapiDialog, 0);
            }
            finally
            {
                for (int i = 0; i < message.RecipCount; i++)
                {
                    // DestroyStructure frees the ANSI string copies that StructureToPtr allocated
                    // inside each element, before the array itself is freed.
                    Marshal.DestroyStructure(message.Recips + i * recipSize, typeof(MapiRecipDesc));
                }

                for (int i = 0; i < message.FileCount; i++)
                {
                    Marshal.DestroyStructure(message.Files + i * fileSize, typeof(MapiFileDesc));
                }

                Marshal.FreeHGlobal(message.Recips);
                if (message.Files != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(message.Files);
                }
            }
        }

        [DllImport("MAPI32.DLL", CharSet = CharSet.Ansi)]
        private static extern int MAPISendMail(IntPtr session, IntPtr hwnd, MapiMessage message, int flags, int reserved);

        /// <summary>
        /// The field order must match the Simple MAPI structure. Because it is a class, the message
        /// is passed to MAPISendMail as a pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiMessage
        {
            public int Reserved;
            public string Subject;
            public string NoteText;
            public string MessageType;
            public string DateReceived;
            public string ConversationID;
            public int Flags;
            public IntPtr Originator;
            public int RecipCount;
            public IntPtr Recips;
            public int FileCount;
            public IntPtr Files;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiRecipDesc
        {
            public int Reserved;
            public int RecipClass;
            public string Name;
            public string Address;
            public int EIDSize;
            public IntPtr EntryID;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private class MapiFileDesc
        {
            public int Reserved;
            public int Flags;
            public int Position;
            public string PathName;
            public string FileName;
            public IntPtr FileType;
        }
    }
}
