/*
 * Serves as the host's COM-callable entry point for the tank scheduling run. Run must wrap the
 * host object into DataSource.Source before GlobalPara.Init, because Init reads through that
 * source, and both must come before Scheduler.DoCalculate.
 */
using Galririx.SC.Extend.Common;
using Galririx.SC.Extend.Mars.Alg;
using Galririx.SC.Extend.Mars.Model;
using Preactor;
using System;

namespace Galririx.SC.Extend.Mars.TankSch.Api
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    [System.Runtime.InteropServices.Guid("adb9c3da-05d2-48f0-bf59-defce87bcb8c")]
    public class Interface : IInterface
    {
        public Interface()
        {
        }

        public int Run(ref PreactorObject preactorComObject, ref object pespComObject)
        {
            DataSource.Source = PreactorFactory.CreatePreactorObject(preactorComObject);
            GlobalPara.Init();
            new Scheduler().DoCalculate();
            // Returns 0 once DoCalculate returns; exceptions pass up to the host caller.
            return 0;
        }
    }
}
