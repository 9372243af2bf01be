using System;
using System.Reflection;
using System.Collections;
using System.Windows.Forms;
using System.Configuration;
using System.Runtime.InteropServices;
using Elephant.AppLoader.Ras;

class AppLoader
{
    public enum InternetAutodialFlags
    {
        ForceOnline = 1,
        ForceUnattended = 2,
        FailIfSecurityCheck = 4,
    }

    [DllImport("wininet.dll")]
    public extern static bool InternetAutodial(
        [MarshalAs(UnmanagedType.U4)] int dwFlags, 
        System.IntPtr hwndParent);

    [DllImport("wininet.dll", SetLastError=true)]
    private extern static bool InternetGetConnectedState(ref uint Flags, uint Reserved);

    [DllImport("wininet", CharSet=CharSet.Auto)]
    public extern static bool InternetCheckConnection(string lpszUrl, [MarshalAs(UnmanagedType.U4)] int dwFlags, [MarshalAs(UnmanagedType.U4)] int dwReserved);
    
    private static bool autoDial = false;
    
    [STAThread]
    public static void Main( string[] args )
    {
        try
        {
#region internet connection
            bool bConnected;
            uint uiFlags = 0;
            bConnected = AppLoader.InternetGetConnectedState(ref uiFlags, 0);

			if(!bConnected)
			{
				AppLoader.InternetAutodial(
					(int)InternetAutodialFlags.ForceUnattended,
					System.IntPtr.Zero);
				autoDial = true;
			}
#endregion

            string startFileName = ConfigurationSettings.AppSettings["Elephant.AppLoader.LoadFrom"];
            string file = string.Empty;

            if(startFileName != null)
            {
                file = startFileName;
            }
            else
            {
                file = "F:\\ElephantB3\\Elephant.Startup\\bin\\Debug\\Elephant.Startup.dll";
            }

            Assembly asm = Assembly.LoadFrom(file);
            
            Type t = asm.GetType("Elephant.Startup.Startup");
            MethodInfo mi = t.GetMethod("DoStartup");
            Object o = Activator.CreateInstance(t);
            mi.Invoke(o, new Object[]{args});

        #region startup exception
        }
        catch(System.IO.FileNotFoundException)
        {
            MessageBox.Show("Unable to establish a connection with the remote server. \nPlease check your Internet connection. If the problem\npersists please contact support.");
        }
        catch( Exception e )
        {
            Console.WriteLine( e.ToString() );
            MessageBox.Show( e.ToString(), "Error", MessageBoxButtons.OK, MessageBoxIcon.Error );
        }
        finally
        {
            if(autoDial)
            {
                HangupRas();
            }
        }
        #endregion
    }

    private static void MyAssemblyLoadEventHandler(object sender, AssemblyLoadEventArgs args)
    {
    }

    private static void LoadAllReferences(Assembly asm, ArrayList loaded)
    {
        Console.WriteLine("----------- " + asm);

        foreach(AssemblyName name in asm.GetReferencedAssemblies())
        {
            Console.WriteLine(name.FullName);
        }
        
        Console.WriteLine("----------- **");
        

        foreach(AssemblyName name in asm.GetReferencedAssemblies())
        {
            if(loaded.Contains(name.FullName))
            {
                Console.WriteLine("### already loaded " + name.ToString());
                continue;
            }

            AppDomainSetup ads = new System.AppDomainSetup();
            ads.ApplicationBase = "http://192.168.1.31/Client/";
            AppDomain domain = AppDomain.CreateDomain("ProviderDomain", null, ads);
            Console.WriteLine("**** " + name.ToString());
            Assembly loadedAsm = domain.Load(name);
            loaded.Add(name.FullName);
            LoadAllReferences(loadedAsm, loaded);
        }
    }

    private static void HangupRas()
    {
        RasConnection[] conns = RasConnectionEnumerator.GetConnections();

        foreach(RasConnection conn in conns)
        {
            conn.HangUp();
        }
    }
}
