/*
 * Registers the COM components the application needs. Main sets up Windows Forms rendering and
 * then calls RegisterDependencies, which passes each file and class ID to RegisterComponent.
 * RegisterComponent checks HKEY_CLASSES_ROOT through IsRegistered and hands the file to
 * RegisterDll.RegisterCOMDll, logging exceptions so later components are still tried.
 */
using Evratra.Secretary.BlackBox;
using Microsoft.Win32;
using System;
using System.Windows.Forms;

namespace Evratra.Secretary.RegisterDependencies
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
         
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            RegisterDependencies();
        }
        private static void RegisterDependencies()
        {
         
            LLog.Trace("Register OCX");
       
            // The first two are forced, so they are registered on every run; Redemption.dll has an
            // empty class ID and is likewise always registered.
            RegisterComponent("dsoframer.ocx","{00460182-9E5E-11d5-B7C8-B8269041DD57}",true);
            RegisterComponent("ComUtilities.dll", "{2E9178C0-D804-4A93-B55D-3FFF54B95FF1}", true);
            RegisterComponent("Redemption.dll", "", false);

         

        }
        private static bool IsRegistered(string clsid)
        {
            RegistryKey key = Registry.ClassesRoot.OpenSubKey("CLSID\\" + clsid);
            // If the ID is not found as a class under CLSID, it is tried as an AppID.
            if (key == null)
            {
                key = Registry.ClassesRoot.OpenSubKey("AppID\\" + clsid);
            }

            key?.Dispose();
            return key != null;
        }
        private static void RegisterComponent(string file,string clsid,bool forceRegister)

        {
            try
            {
                // An empty class ID cannot be looked up, so the file is registered without
                // checking.
                if (clsid == "")
                {
                    RegisterDll.RegisterCOMDll(file);
                }
                else if (!IsRegistered(clsid) || forceRegister)
                {

                    RegisterDll.RegisterCOMDll(file);


                }

            }
            catch (Exception ex)
            {
                LLog.ErrorException(ex.Message, ex);
            }


        }

    }
}
