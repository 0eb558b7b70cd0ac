/*
 * Declares the COM-visible Run entry, through which the host passes its Preactor object and a
 * second COM object by reference.
 */
using Preactor;

namespace Galririx.SC.Extend.Mars.TankSch.Api
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("5e0b7a51-3c2d-4f86-9a1e-7d4c2b9f6a13")]
    public interface IInterface
    {
        int Run(ref PreactorObject preactorComObject, ref object pespComObject);
    }
}
