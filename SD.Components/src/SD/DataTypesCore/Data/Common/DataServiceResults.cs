/*
 * Plain result records for lookups of services, locations, departments, hardware and users, with
 * each property serialized by XmlSerializer as an XML attribute rather than an element.
 * UserDetailsResult extends UserSearchResult, so a details result can stand wherever a search
 * result is expected. Each ToString joins the fields with fixed separators, and a null field just
 * leaves a gap.
 */
using System;
using System.Xml.Serialization;

namespace SD.DataTypesCore.Data.Common
{
    /// <summary>A business service offered by the desk.</summary>
    [Serializable]
    public class BusinessServiceSearchResult
    {
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Description { get; set; }

        public override string ToString()
        {
            return Name + " (" + Id + "): " + Description;
        }
    }

    /// <summary>A business location (site, office).</summary>
    [Serializable]
    public class BusinessLocationSearchResult
    {
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Address { get; set; }

        public override string ToString()
        {
            return Name + " (" + Id + "), " + Address;
        }
    }

    [Serializable]
    public class DepartmentSearchResult
    {
        [XmlAttribute] public string Id { get; set; }
        [XmlAttribute] public string Name { get; set; }

        public override string ToString()
        {
            return Name + " (" + Id + ")";
        }
    }

    /// <summary>A hardware catalogue item.</summary>
    [Serializable]
    public class AllHardwareSearchResult
    {
        [XmlAttribute] public string AssetType { get; set; }
        [XmlAttribute] public string Catalog { get; set; }
        [XmlAttribute] public string ItemName { get; set; }
        [XmlAttribute] public string Manufacturer { get; set; }
        [XmlAttribute] public string Model { get; set; }
        [XmlAttribute] public string PartNumber { get; set; }
        [XmlAttribute] public string Status { get; set; }

        public override string ToString()
        {
            // With ItemName "Laptop", AssetType "Computer", Manufacturer "M", Model "X1",
            // PartNumber "42", Catalog "Std" and Status "Active", this gives "Laptop: Computer, M
            // X1, part 42, Std, Active".
            return ItemName + ": " + AssetType + ", " + Manufacturer + " " + Model + ", part " + PartNumber + ", " + Catalog + ", " + Status;
        }
    }

    [Serializable]
    public class UserSearchResult
    {
        [XmlAttribute] public string UserId { get; set; }
        [XmlAttribute] public string Name { get; set; }
        [XmlAttribute] public string Email { get; set; }

        public override string ToString()
        {
            return Name + " <" + Email + "> (" + UserId + ")";
        }
    }

    /// <summary>A user with the names of the department and location the user belongs to.</summary>
    [Serializable]
    public class UserDetailsResult : UserSearchResult
    {
        [XmlAttribute] public string Phone { get; set; }
        [XmlAttribute] public string Department { get; set; }
        [XmlAttribute] public string Location { get; set; }

        public override string ToString()
        {
            // Reuses the base text. With UserId "u1", Name "N", a null Email, Phone "100",
            // Department "IT" and Location "HQ", it gives "N <> (u1), phone 100, IT, HQ".
            return base.ToString() + ", phone " + Phone + ", " + Department + ", " + Location;
        }
    }
}
