/*
 * Keeps the presence state of one contact: a state value, a personal status line with its time,
 * and an avatar with a timestamp, an image file path and two bitmaps loaded from that path. The
 * contact id is fixed at construction. Setting AvatarPath is the only place the bitmaps are loaded
 * or cleared, so the path and the images change together. The five-argument constructor goes
 * through that setter, so it loads the image too.
 */
using System;
using System.Drawing;

using RennoZa.Common.Logger;
using RennoZa.Common.DataTypes;
using RennoZa.Common.Enumerations;

namespace RennoZa.Common.Contacts
{
        public class ContactStatus
        {
                string contactID;
                Bitmap avatarImage;
                Bitmap avatarThumb;
                /// <summary>
                /// Starts in year 1, so any stamp with more ticks counts as newer when stamps are
                /// compared by tick count.
                /// </summary>
                DateTime avatarLC = new DateTime(1, 1, 1, 1, 1, 1);
                string avatarPath = "";
                string statusLine = "";
                DateTime statusLineTime = new DateTime(1, 1, 1, 1, 1, 1);
                /// <summary>
                /// A new status starts offline.
                /// </summary>
                EnumContactState status = EnumContactState.escOffline;

                /// <summary>
                /// Private so that every instance has a contact id.
                /// </summary>
                private ContactStatus()
                {
                }

                public ContactStatus(string newContactID)
                {
                        contactID = newContactID;
                }

                public ContactStatus(string newContactID, DateTime newAvatarLC, string newAvatarPath, string newStatusLine, DateTime newStatusLineTime)
                {
                        contactID = newContactID;
                        this.avatarLC = newAvatarLC;
                        // Uses the property rather than the field, so the image file is read here;
                        // an unreadable file leaves the path empty.
                        this.AvatarPath = newAvatarPath;
                        this.statusLine = newStatusLine;
                        this.statusLineTime = newStatusLineTime;
                }

                /// <summary>
                /// Торговая марка контакта по которой производиться его идентификация
                /// </summary>
                public string ContactID
                {
                        get
                        {
                                return contactID;
                        }
                }

                /// <summary>
                /// Торговая марка аватары
                /// </summary>
                public DateTime AvatarLC
                {
                        get
                        {
                                return avatarLC;
                        }
                        set
                        {
                                avatarLC = value;
                        }
                }

                /// <summary>
                /// Путь и имя файла с аватарой контакта
                /// </summary>
                public string AvatarPath
                {
                        get
                        {
                                return avatarPath;
                        }
                        set
                        {
                                avatarPath = value;
                                if (!String.IsNullOrEmpty(avatarPath))
                                {
                                        try
                                        {
                                                // The file is loaded into a temporary bitmap and
                                                // copied, and the temporary is disposed at the end
                                                // of the using block. GDI+ keeps the file open for a
                                                // bitmap created from a path, so the copy lets the
                                                // file go.
                                                using (Bitmap source = new Bitmap(avatarPath))
                                                {
                                                        avatarImage = new Bitmap(source);
                                                }
                                                // Scales the copy to a fixed 100 by 100 thumbnail
                                                // without keeping the aspect ratio.
                                                avatarThumb = new Bitmap(avatarImage, 100, 100);


                                        }
                                        catch
                                        {
                                                // Any failure, such as a missing or invalid file,
                                                // clears both images and the path, so AvatarPath
                                                // reads back as "" rather than the value that was
                                                // set.
                                                avatarImage = null;
                                                avatarThumb = null;
                                                avatarPath = "";
                                        }
                                }
                                else
                                {
                                        // Null or empty input also ends as "", never null.
                                        avatarImage = null;
                                        avatarThumb = null;
                                        avatarPath = "";
                                }
                        }
                }

                /// <summary>
                /// Null until a path loads successfully.
                /// </summary>
                public Bitmap AvatarImage
                {
                        get
                        {
                                return avatarImage;
                        }
                }

                public Bitmap AvatarThumb
                {
                        get
                        {
                                return avatarThumb;
                        }
                }

                /// <summary>
                /// Личный статус
                /// </summary>
                public string StatusLine
                {
                        get
                        {
                                return this.statusLine;
                        }
                        set
                        {
                                statusLine = value;
                        }
                }

                /// <summary>
                /// Состояние контакта, как оно было определено последним в XML/Call
                /// </summary>
                public EnumContactState Status
                {
                        get
                        {
                                return status;
                        }
                        set
                        {
                                status = value;
                        }
                }

                public DateTime StatusLineTime
                {
                        get
                        {
                                return statusLineTime;
                        }
                        set
                        {
                                statusLineTime = value;
                        }
                }
        }
}
