namespace Shoozla.DataModel.Helper
{
    using System;
    using System.Management; 
    using System.Security.Permissions;
    using System.Security.Principal;

    /// <summary>
    /// Class for calculating the best amount of threads for a local operation depending on the avaiable physical 
    /// CPU cores.
    /// </summary>
    public static class ThreadHelper
    {
        /// <summary>
        /// Calculates the treads.
        /// </summary>
        /// <param name="itemsCount">The items count.</param>
        /// <param name="threadingFactor">The threading factor.</param>
        /// <returns><c>-1</c> if the number of threads should be the default; number of threads otherwise</returns>
        public static int CalculateTreads(int itemsCount, ThreadingFactorEnum threadingFactor)
        {
            switch (threadingFactor)
            {
                case ThreadingFactorEnum.Single:
                    string nameOfComputer = Environment.MachineName;

                    using (ManagementObject myMachine =
                        new ManagementObject("Win32_ComputerSystem.Name=\"" + nameOfComputer + "\""))
                    {
                        return int.Parse(myMachine["NumberOfLogicalProcessors"].ToString());
                    }
                default:
                    return -1;
            }            
        }
    }
}
