/*
 * Holds one person's name, birth date and birthplace; FioWithAppendix adds a fixed suffix when
 * IsMain is false, so an IsMain left unset marks the person as additional.
 */
using System;

namespace DRADELIN.Services.Nbki.DataModel.SimpleModel.Out.Base
{
    public class PersonData
    {
        public string Fio { get; set; }
        public string FioWithAppendix { get => Fio != null ? $"{Fio}{FioAppendix}" : null; }
        public string FioAppendix { get => !IsMain ? " (дополнительно)" : ""; }
        public DateTime? BirthDate { get;  set; }
        public string BirthPlace { get; set; }
        public bool IsMain { get; set; }
    }
}
