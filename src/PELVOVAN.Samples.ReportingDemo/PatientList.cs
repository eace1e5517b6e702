using System;
using System.Collections.ObjectModel;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// The work list the main window shows while no document is open; a double click on a patient
    /// starts a new report.
    /// </summary>
    public class PatientList
    {
        public PatientList()
        {
            Patients = new ObservableCollection<Patient>
            {
                new Patient { PatientId = "0001", Name = "Patient A", DateOfBirth = new DateTime(1950, 1, 1), Examination = "Chest X-ray" },
                new Patient { PatientId = "0002", Name = "Patient B", DateOfBirth = new DateTime(1970, 6, 15), Examination = "CT Abdomen" },
                new Patient { PatientId = "0003", Name = "Patient C", DateOfBirth = new DateTime(1985, 11, 30), Examination = "MRI Knee" }
            };
        }

        public ObservableCollection<Patient> Patients { get; private set; }
    }

    /// <summary>One row of the work list.</summary>
    public class Patient
    {
        public string PatientId { get; set; }

        public string Name { get; set; }

        public DateTime DateOfBirth { get; set; }

        public string Examination { get; set; }
    }
}
