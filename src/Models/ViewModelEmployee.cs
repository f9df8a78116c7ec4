/*
 * Holds a list of employees and the one currently selected.
 */
using System.Collections.Generic;

namespace LanvaTix.Models
{
    public class ViewModelEmployee
    {
        public List<Employee> Employees { get; set; }
        public Employee SelectedEmployee { get; set; }
    }
}
