/*
 * Holds one contact as read from an address book. It has the person's name, work and note fields,
 * a birthday in 2001-based seconds, and a list of detail entries. Through DataBaseModel it can be
 * selected and flagged as recovered. Each detail entry is tagged with a ContactContentType and
 * carries a label, a value, address parts, a service and a date.
 */
using System;
using System.Collections.Generic;

namespace SqliteDAO.Model
{
    public class ContactModel : DataBaseModel
    {
        public int RowId { get; set; }
        public string ContactName { get; set; }
        public string Company { get; set; }
        public string Department { get; set; }
        public string JobTitle { get; set; }
        public string Note { get; set; }
        /// <summary>
        /// Seconds since 2001-01-01, as the address book keeps it; 0 when there is none.
        /// </summary>
        public double BirthDay { get; set; }
        /// <summary>
        /// Starts as an empty list, not null, so a reader can add details or loop over them
        /// straight away.
        /// </summary>
        public List<ContactDetailModel> ContactDetailList { get; set; } = new List<ContactDetailModel>();
    }

    public class ContactDetailModel
    {
        public ContactContentType ContentType { get; set; }
        public string Label { get; set; }
        public string Value { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string PotalCode { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string Service { get; set; }
        public DateTime Date { get; set; }
    }

    public enum ContactContentType
    {
        Phone,
        Email,
        URL,
        Address,
        Service,
        Date,
        Relation,
    }
}
