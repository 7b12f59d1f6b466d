/*
 * Applies an already-downloaded update package to the program's startup directory, then launches
 * the main program and exits. On load, Form1_Load checks that the install path is not a drive
 * root, downloads a list of "name|kind" lines into get_dirlists, and quits if that list looks
 * empty. When both the marker file and updatetemp.zip exist, it ends running autokeil processes,
 * deletes the top-level entries that is_ok_can_del allows, extracts the zip, removes the marker
 * and zip, and starts AutoKeil.exe. MessageBoxw shows a notice for about five seconds without
 * needing a click.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Diagnostics;
using Ionic.Zip;
using SMTRecognition_WebCam;

namespace welvinex {
    public partial class Form1 : Form {

        /// <summary>
        /// One notice form, created with Form1, which MessageBoxw shows and hides again rather than
        /// recreating.
        /// </summary>
        SMTRecognition_WebCam.Form_msg pw1 = new SMTRecognition_WebCam.Form_msg();
        public static string api_url_main = "https://updates.example";
        /// <summary>
        /// Stays empty until Form1_Load downloads the list; while empty, is_ok_can_del returns 0
        /// except in the folder-name case.
        /// </summary>
        string get_dirlists = "";
        public Form1() {
            InitializeComponent();
        }


        /// <summary>
        /// Returns 32 lowercase hex characters, two per hash byte, so byte 0x0A becomes "0a"; any
        /// failure, including a missing file under FileMode.Open, is rethrown as a plain Exception
        /// carrying the original message.
        /// </summary>
        public static string GetMD5HashFromFile(string fileName) {
            try {
                FileStream file = new System.IO.FileStream(fileName, System.IO.FileMode.Open);
                System.Security.Cryptography.MD5 md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                for (int i = 0; i < retVal.Length; i++) {
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            } catch (Exception ex) {
                throw new Exception("GetMD5HashFromFile() fail,error:" + ex.Message);
            }
        } 
       
        /// <summary>
        /// Blocks the caller for about 500 × 10 ms = 5 seconds, then hides the form.
        /// </summary>
        public void MessageBoxw(string msg) {
            pw1.msg = msg;
            pw1.TopMost = true;
            pw1.Show();
            int i = 0;
            while (i < 500) {
                i++;
                System.Threading.Thread.Sleep(10);
                // Lets the notice form paint and handle input during the sleeps; without it the
                // window would stay blank until the loop ends.
                Application.DoEvents();
            }
            try {
                pw1.Hide();
            } catch { }
        }

        /*
         1是可以删除     0是不可以删除
         */

        public int is_ok_can_del(string name1, int is_dir0_or_file1) {
            // If the lowercased startup folder name contains this text, every entry counts as
            // deletable and the list is not read.
            var root = new DirectoryInfo(Application.StartupPath);
            if (root.Name.ToLower().IndexOf("深木v2") != -1) {
                return 1;
            }
            // Each line must be "name|kind"; the name must match exactly after trimming,
            // case-sensitively, and the kind must equal the argument's digits, so "bin|0" matches
            // ("bin",0) but not ("bin",1) or ("Bin",0). Lines without '|' and blank names never
            // match.
            string[] arr = get_dirlists.Split('\n');
            foreach (string arr0 in arr) {
                if (arr0.Trim() != "") {
                    string[] arr1 = arr0.Trim().Split('|');
                    if (arr1.Length >= 2) {
                        if (arr1[1].Trim() == is_dir0_or_file1.ToString() && arr1[0].Trim() == name1 && arr1[0].Trim() != "") {
                            return 1;
                        }
                    }
                }
            }

            // Anything not listed is kept.
            return 0;

        }
        private void Form1_Load(object sender, EventArgs e) {
           
            try {
                try {
                    string path = Application.StartupPath.Replace("/", "\\").Replace("\\\\", "\\");
                    // "C:\app" splits into "C:" and "app" and passes; a drive root such as "C:\"
                    // gives an empty second part and exits, and a path with no backslash throws
                    // here and lands in the err001 handler.
                    if (path.Split('\\')[1].Trim() == "") {
                        System.Windows.Forms.MessageBox.Show("请把本软件重新安装在比如 C:\\深木V2  这个目录下才能支持自动升级软件，或联系qq10000000");
                        System.Environment.Exit(0);
                        return;
                    }
                } catch {
                    System.Windows.Forms.MessageBox.Show("err001,请把本软件重新安装在比如 C:\\深木V2  这个目录下才能支持自动升级软件，或联系qq10000000");
                    System.Environment.Exit(0);
                    return;
                }
                //下载排除文件列表
                try {
                    WebClient wc0 = new WebClient();
                    wc0.Credentials = CredentialCache.DefaultCredentials;
                    
                        // A failed download only shows the error; get_dirlists stays empty, so the
                        // check below exits.
                        byte[] mmFileData0 = wc0.DownloadData(api_url_main+"/api_servers/listdel.aspx");
                        get_dirlists = System.Text.Encoding.UTF8.GetString(mmFileData0);
                    
                } catch(Exception ex0) {
                    System.Windows.Forms.MessageBox.Show(ex0.Message+ex0.StackTrace);
                }




                // Needs at least 10 characters and one '|' before anything is deleted.
                if (get_dirlists.Length < 10 || get_dirlists.IndexOf("|") == -1) {
                    System.Windows.Forms.MessageBox.Show("未联网或服务器异常，请联系qq:10000000 ");
                    System.Environment.Exit(0);
                    return;
                }

                //检查更新包是否已经下载完毕，是的话先开始在线更新
                if (File.Exists(Application.StartupPath + "\\updatedownok.ini") && File.Exists(Application.StartupPath + "\\updatetemp.zip")) {
                    //等待 AutoKeil.exe进程结束
                    int ii = 0;
                    // Up to 10 rounds, each starting with a 600 ms sleep (about 6 s at most): a
                    // round kills the first autokeil process it can and waits for it, and the loop
                    // stops at the first round that finds none.
                    try {
                        while (ii < 10) {
                            System.Threading.Thread.Sleep(600);
                            ii++;
                            int tryok = 0;
                            int need_kill_process_stat = 0;
                            try {
                                foreach (Process process in Process.GetProcesses()) {
                                    if (process.ProcessName.ToLower() == "autokeil") {
                                        need_kill_process_stat = 1;
                                        try {
                                            process.Kill();
                                            process.WaitForExit();
                                            tryok = 1;
                                            break;
                                        } catch (Win32Exception win32Ex) {
                                            // process was terminating or can't be terminated - deal with it
                                        } catch (InvalidOperationException invOpEx) {
                                            // process has already exited - might be able to let this one go
                                        }
                                    }
                                }
                            } catch { }
                            if (need_kill_process_stat == 0) {
                                break;
                            }

                        }

                    } catch { }



                    //删除原来的项目   
                    FileInfo fileinfo1 = new System.IO.FileInfo(Application.StartupPath + "\\updatetemp.zip");
                    // A zip under 1,000,000 bytes stops the update before any file is deleted,
                    // which is why this check comes first.
                    if (fileinfo1.Length < 1000000) {
                        System.Windows.Forms.MessageBox.Show("updatedown.zip的文件大小太小，可能已损坏，请联系qq10000000");
                        System.Environment.Exit(0);
                        return;
                    }
                    MessageBoxw("在线更新中，请暂勿打开本软件，等在线更新结束后30秒后再打开本软件，否则在线更新会失败 (本窗口5秒后自动关闭)");

                    try {
                        DirectoryInfo root = new DirectoryInfo(Application.StartupPath);
                        // Only top-level entries are examined; an allowed directory is deleted
                        // recursively.
                        FileSystemInfo[] files = root.GetFileSystemInfos();
                        foreach (FileSystemInfo i in files) {
                            try {
                                if (i is DirectoryInfo) {
                                    DirectoryInfo subdir = new DirectoryInfo(i.FullName);
                                    // FullName includes the parent path, so if the startup path
                                    // itself contains "nopub_", every directory is kept.
                                    if (i.FullName.IndexOf("nopub_") == -1) {
                                        if(is_ok_can_del(i.Name,0)==1){
                                        subdir.Delete(true);
                                        }else{
                                        }
                                    }
                                } else {
                                    // Case-insensitive substring checks keep the marker, the zip,
                                    // the Ionic libraries, this executable and is_simu.ini, which
                                    // extraction and the updater itself still need.
                                    if (i.FullName.ToLower().IndexOf("updatedownok") == -1 &&
                                        i.FullName.ToLower().IndexOf("updatetemp") == -1 &&
                                        i.FullName.ToLower().IndexOf("ionic.") == -1 &&
                                        i.FullName.ToLower().IndexOf("welvinex.exe") == -1 &&
                                        i.FullName.ToLower().IndexOf("is_simu.ini") == -1) {
                                        // Per-entry try/catch means a locked file is skipped and
                                        // the loop goes on.
                                        if(is_ok_can_del(i.Name,1)==1){
                                        File.Delete(i.FullName);
                                        }else{
                                        }
                                    }else{
                                    }
}
                            } catch { }
                        }
                    } catch { }


       try{

                    // Entry names are decoded as GBK; DoNotOverwrite leaves any surviving file in
                    // place and skips the zip's copy of it.
                    using (ZipFile zip1 = new ZipFile(Application.StartupPath + "\\updatetemp.zip", Encoding.GetEncoding("gbk"))) {
                        zip1.ExtractAll(Application.StartupPath, ExtractExistingFileAction.DoNotOverwrite); 
                       
                    }


                    // The marker is removed only after extraction succeeds; if extraction throws,
                    // marker and zip both remain and the next launch repeats the whole update.
                    File.Delete(Application.StartupPath + "\\updatedownok.ini");
                    try { File.Delete(Application.StartupPath + "\\updatetemp.zip"); } catch { }
                    }catch(Exception  ex){
                    System.Windows.Forms.MessageBox.Show(ex.Message+ex.StackTrace);
                    }

                    try {
                        // If starting fails, the error is shown and control falls through to the
                        // exit below.
                        System.Diagnostics.Process.Start(Application.StartupPath + "\\AutoKeil.exe");
                        System.Environment.Exit(0);
                    } catch (Exception ex) {
                        System.Windows.Forms.MessageBox.Show(ex.Message+ex.StackTrace);
                    }
                } else {
                    // Reached when either the marker or the zip is missing.
                    MessageBox.Show(" 无更新文件，无法更新！");
                }
            } catch { }
            // Every path ends here, including after exceptions swallowed by the outer catch.
            System.Environment.Exit(0);
        }

       
    }
}
