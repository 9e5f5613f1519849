/*
 * Builds one process-wide Ninject kernel from the patch automation services module, with null
 * injection allowed, created once when the class is initialized.
 */
using Ninject;
using System.Diagnostics.CodeAnalysis;

namespace Quamenia.ManagementSuite.PatchAutomation.Services.IoC
{
    [ExcludeFromCodeCoverage]
    public static class Kernel
    {
        private static StandardKernel GetKernel()
        {
            var kernel = new StandardKernel(new[] { new PatchAutomationServicesModule() });
            kernel.Settings.AllowNullInjection = true;
            return kernel; 
        }

        public static readonly StandardKernel Instance = GetKernel();    
    }
}
