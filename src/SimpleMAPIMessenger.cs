/*
 * Hands the data model's files to the default mail client through Simple MAPI calls exported by
 * PSPEmail.dll. CreateInstance obtains the native handle, then Initialize attaches each file from
 * AttachmentList and EmbedList the same way. SendMail then starts the send with empty text
 * arguments. Each call passes the simpleMAPI handle, so they must run in that order. For two
 * client names the send runs on a BackgroundWorker and SendMail returns at once; otherwise it runs
 * on the calling thread under a busy cursor. The handle is terminated and the model dropped when
 * the background send completes, or when the synchronous send succeeds.
 */
using System;
using System.Text;

using Cyrofen.GoldenGate.PluginCommon;
using Cyrofen.GoldenGate.SharedUI;

namespace Cyrofen.GoldenGate.Share.Email
{
    public class SimpleMAPIMessenger:IMessenger
    {
       [System.Runtime.InteropServices.DllImport("PSPEmail.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        public static extern IntPtr SimpleMAPIInitialize();
       [System.Runtime.InteropServices.DllImport("PSPEmail.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
       public static extern Int32 SimpleMAPIAttach(IntPtr pMAPI, String filelist);
       [System.Runtime.InteropServices.DllImport("PSPEmail.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
       public static extern Int32 SimpleMAPISend(IntPtr pMAPI, IntPtr hWnd, String subject, String body);
       [System.Runtime.InteropServices.DllImport("PSPEmail.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
       public static extern Int32 SimpleMAPITerminate(IntPtr pMAPI);
       [System.Runtime.InteropServices.DllImport("PSPEmail.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
       public static extern Int32 SimpleMAPIGetLastError(IntPtr pMAPI);

       [System.Runtime.InteropServices.DllImport("PSPEmail.dll", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
       public static extern Int32 IsSimpleMAPISupported();

       public static Boolean IsSimpleMAPIProvided
       {
           get
           {
               Boolean returnValue = false;
               // Only a result of exactly 1 counts as support, unlike the nonzero test used for
               // Extended MAPI.
               returnValue = (IsSimpleMAPISupported() == 1) ? true : false;
               return returnValue; 
           }
       }

       /// <summary>
       /// Zero until CreateInstance succeeds; each native call below takes it.
       /// </summary>
       private IntPtr simpleMAPI;
       private Model dataModel;
       private String lastErrorMessage = "No error";
       public String LastErrorMessage
       {
           get
           {
               // Reading resets the message to "No error", so a failure is reported once.
               String returnValue = lastErrorMessage;
               lastErrorMessage = "No error";
               return returnValue;
           }
       }

        private System.ComponentModel.BackgroundWorker bw;

        public SimpleMAPIMessenger(Model data)
        {
            this.dataModel = data;
            this.simpleMAPI = IntPtr.Zero;
        }

        public Boolean CreateInstance()
        {
            try
            {
                this.simpleMAPI = SimpleMAPIInitialize();
                // A zero handle marks failure; the error code is then requested with that zero
                // handle.
                if (this.simpleMAPI == IntPtr.Zero)
                {
                    throw new Exception(String.Format("Fail to create an instance of simple MAPI with the error code, {0}", SimpleMAPIGetLastError(simpleMAPI)));
                }
                return true;
            }
            catch(Exception e)
            {
                lastErrorMessage = e.Message;
                return false;
            }
        }

        public Boolean Initialize()
        {
            String attachedfile=String.Empty;
            System.Text.StringBuilder sbText;
            try
            {
                foreach (MailItem data in this.dataModel.AttachmentList)
                {
                    // Remembers the current item so the failure message can name the file that
                    // stopped the loop.
                    attachedfile = data.LocalPath;
                    sbText = null;
                    // The native attach receives the short path from ToShortPathName, not the
                    // original path.
                    EngineModel.GetInstance().ToShortPathName(data.LocalPath, out sbText);

                    // A failed attach makes Initialize fail, with the native error code.
                    if (SimpleMAPIAttach(this.simpleMAPI, sbText.ToString()) == 0)
                        throw new Exception("Simple MAPI gets the error code: " + SimpleMAPIGetLastError(simpleMAPI));
                }

                // Embedded items go through the same attach call as ordinary attachments, since
                // this attach call takes no embed flag.
                foreach (MailItem data in this.dataModel.EmbedList)
                {
                    attachedfile = data.LocalPath;
                    sbText = null;
                    EngineModel.GetInstance().ToShortPathName(data.LocalPath, out sbText);
                    if (SimpleMAPIAttach(this.simpleMAPI, sbText.ToString()) == 0)
                        throw new Exception("Simple MAPI gets the error code: " + SimpleMAPIGetLastError(simpleMAPI));
                }
                return true;
            }
            catch (Exception e)
            {
                SimpleMAPIGetLastError(simpleMAPI);
                // Combines the failing path with the exception text, which already carries the
                // native error code.
                lastErrorMessage = String.Format(ResourceLoader.LoadString("SimpleMAPIAttachFailure"), attachedfile, e.Message);
                return false;
            }
        }

        public Boolean SendMail(Object information)
        {
            System.Windows.Window main = System.Windows.Application.Current.MainWindow;
            // Native handle of the main window, passed as the parent window to the synchronous
            // send.
            IntPtr hwnd = new System.Windows.Interop.WindowInteropHelper(main).Handle;
            String MailAccount;
            // For these two client names the send runs on a BackgroundWorker and the call returns
            // true immediately; any other name falls through to the synchronous send below.
            switch (EngineModel.GetInstance().GetDefaultMailClientName())
            {
                case "Windows Mail":
                    //async code, otherwise there will have strange bug
                    this.bw = new System.ComponentModel.BackgroundWorker();
                    bw.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_DoWork);
                    bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
                    bw.RunWorkerAsync(hwnd);
                    return true;
                case "WordPerfect Mail":
                    this.bw = new System.ComponentModel.BackgroundWorker();
                    bw.DoWork += new System.ComponentModel.DoWorkEventHandler(bw_DoWork);
                    bw.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(bw_RunWorkerCompleted);
                    bw.RunWorkerAsync(hwnd);
                    return true;
            }
                        
            //sync code
            MailAccount = String.Empty;
            // Both text arguments to the send are empty strings, with MailAccount filling the
            // subject position.
            String body = String.Empty;
            Int32 lastError = 0;
            try
            {
                ExternalService.GetInstance().ApplicationService.BusyCursor.Show();
                if (SimpleMAPISend(simpleMAPI, hwnd, MailAccount, body) == 0)
                {
                    lastError = SimpleMAPIGetLastError(simpleMAPI);
                    // A failed send with code 3 is still treated as success; every other code is
                    // traced and turned into SimpleMAPISendFailure.
                    if (lastError != 3)
                    {
                        TraceEx.WriteLine("Simple MAPI gets the error code: " + lastError);
                        throw new Exception(ResourceLoader.LoadString("SimpleMAPISendFailure"));
                    }
                }
                // The handle is terminated and the model released only on success; after a failure
                // the handle stays open.
                SimpleMAPITerminate(simpleMAPI);
                this.dataModel = null;
                return true;
            }
            catch (Exception e)
            {
                lastErrorMessage = e.Message;               
                return false;
            }
            finally
            {
                ExternalService.GetInstance().ApplicationService.BusyCursor.Close();
                // After the busy cursor closes, the calling thread waits one second before the
                // main window is brought back to the front.
                System.Threading.Thread.Sleep(1000);
                System.Windows.Application.Current.MainWindow.Activate();
            }
        }

        void bw_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            String MailAccount = String.Empty;
            String body = String.Empty;
            Int32 lastError = 0;
            try
            {       
                // The worker passes a zero window handle, not the hwnd given to RunWorkerAsync.
                if (SimpleMAPISend(simpleMAPI, IntPtr.Zero, MailAccount, body) == 0)
                {
                    // Same code-3 rule as the synchronous path, but the empty catch below swallows
                    // the exception, so the background path never updates lastErrorMessage.
                    lastError = SimpleMAPIGetLastError(simpleMAPI);
                    if (lastError != 3)
                    {
                        TraceEx.WriteLine("Simple MAPI gets the error code: " + lastError);
                        throw new Exception(ResourceLoader.LoadString("SimpleMAPISendFailure"));
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        void bw_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // Runs after the worker ends whatever the send result, releasing the handle and
            // dropping the model.
            SimpleMAPITerminate(simpleMAPI);
            this.dataModel = null;
        }
    }
}
