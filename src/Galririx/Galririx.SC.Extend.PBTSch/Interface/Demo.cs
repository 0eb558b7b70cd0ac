using Galririx.SC.Extend.Common;
using Galririx.SC.Extend.Mars.Model;
using Galririx.SC.Extend.Mars.TankSch.DataCtrl;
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
    }
}
