namespace Veltelio.NextOfKin.Enums
{
    /// <summary>
    /// Implicit values: nextOfKin is 0, employee is 1; append new members.
    /// </summary>
    public enum UserType
    {
        /// <summary>
        /// User is a next of kin to an alarm contact
        /// </summary>
        nextOfKin,

        /// <summary>
        /// User is an employee working for certain customer
        /// </summary>
        employee
    }
}
