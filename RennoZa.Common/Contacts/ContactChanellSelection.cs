/*
 * Holds how a contact is to be reached: a channel choice, a channel index and three flags for
 * profile, built-in and phone use. The profile and phone flags are kept as opposites: they start
 * as false and true, each setter writes both, and CopyTo copies both, so UsePhone always equals
 * !UseProfile. CopyTo is the one place that moves state between instances, and both the copy
 * constructor and Clone go through it, so a field added later must be copied there too.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using RennoZa.Common.Enumerations;

namespace RennoZa.Common.Contacts
{
        /// <summary>
        /// Информация о выборе контакта: под каким номером; от профиля или из общего адреса 
        /// Class which defines communication settings im or call
        /// </summary>
        [XmlInclude(typeof(ContactChanellSelection))]
        public class ContactChanellSelection : ICloneable
        {
                /// <summary>
                /// selected communication type (on of this.channels)
                /// </summary>
                [XmlAttribute]
                public EnumChannel affinedChannel = EnumChannel.ecUserSelectable;

                /// <summary>
                /// Starts opposite to usePhone; only the UseProfile and UsePhone setters and CopyTo
                /// change either of them.
                /// </summary>
                private bool useProfile = false; // вместо UsePhone
                private bool useInt = false;
                private bool usePhone = true;
                /// <summary>
                /// With no initializer this starts at 0.
                /// </summary>
                private int chanellIndex; // -1 - любой, 0-усройства, 1-встроенный, 2-профиля

                /// <summary>
                /// constructor
                /// </summary>
                public ContactChanellSelection()
                {
                        this.affinedChannel = EnumChannel.ecUserSelectable;
                }

                /// <summary>
                /// copy constructor
                /// </summary>
                /// <param name="ccs">ContactChanellSelection</param>
                public ContactChanellSelection(ContactChanellSelection ccs)
                {
                        // The field initializers run before this call, so every field ends up
                        // equal to ccs; a null ccs throws NullReferenceException here.
                        ccs.CopyTo(this);
                }

                public EnumChannel AffinedChannel
                {
                        get
                        {
                                return this.affinedChannel;
                        }
                        set
                        {
                                this.affinedChannel = value;
                        }
                }

                public bool UseProfile
                {
                        get
                        {
                                return useProfile;
                        }
                        set
                        {
                                useProfile = value;
                                // Setting UseProfile also sets UsePhone to the opposite, so when
                                // both setters are called in a row, as when an instance is filled
                                // property by property, the later call decides both flags.
                                usePhone = !value;
                        }
                }

                public bool UseInt
                {
                        get
                        {
                                return useInt;
                        }
                        set
                        {
                                // UseInt is independent of the other two flags and may be true
                                // together with either of them.
                                useInt = value;
                        }
                }

                public bool UsePhone
                {
                        get
                        {
                                return usePhone;
                        }
                        set
                        {
                                usePhone = value;
                                // Mirror of the UseProfile setter: UsePhone = true, for example,
                                // leaves UseProfile false.
                                useProfile = !value;
                        }
                }

                public int ChanellIndex
                {
                        get
                        {
                                return chanellIndex;
                        }
                        set
                        {
                                chanellIndex = value;
                        }
                }

                /// <summary>
                /// Копирует данные в приемник
                /// Copies the value into ccs, so the caller keeps its own instance.
                /// </summary>
                public void CopyTo(ContactChanellSelection newCCS)
                {
                        // Writes the private fields directly rather than through the setters, so
                        // the pair of opposite flags is copied as it stands without one setter
                        // overriding the other.
                        newCCS.chanellIndex = chanellIndex;
                        newCCS.usePhone = usePhone;
                        newCCS.useProfile = useProfile;
                        newCCS.useInt = useInt;
                        newCCS.affinedChannel = this.affinedChannel;
                }

                // Часть из иинтерфейса ICloneable
                public object Clone()
                {
                        // Built with the default constructor and then overwritten by CopyTo, so
                        // the clone matches what the copy constructor gives.
                        ContactChanellSelection newCCS = new ContactChanellSelection();
                        this.CopyTo(newCCS);
                        return newCCS;
                }
        }
}
