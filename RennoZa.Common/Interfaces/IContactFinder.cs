/*
 * Declares three Contact lookups: by id, and by SIP or int id with a createNew flag and an
 * optional displayName that defaults to empty.
 */
using RennoZa.Common.Contacts;

namespace RennoZa.Common.Interfaces
{
    public interface IContactFinder
    {
        Contact getContactByID(string contactid);
        Contact getContactBySip(string sipid,bool createNew,string displayName="");
        Contact getContactByInt(string intid, bool createNew, string displayName = "");
    }
}
