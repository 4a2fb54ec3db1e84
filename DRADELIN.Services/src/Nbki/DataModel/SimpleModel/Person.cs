/*
 * Holds a person's name parts, gender, birth date and birthplace for a request; BirthDate is
 * non-nullable, so unset means DateTime.MinValue.
 */
using System;

namespace DRADELIN.Services.Nbki.DataModel.SimpleModel
{
    public class Person
    {
        public string LastName { get; set; }
        public string FirstName { get; set; }
        public string FatherName { get; set; }
        public Gender Gender { get; set; }
        public DateTime BirthDate { get; set; }
        public string PlaceOfBirth { get; set; }
    }
}
