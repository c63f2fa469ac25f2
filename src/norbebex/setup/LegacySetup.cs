using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Web.Script.Serialization;
/// <summary>
/// Every file must match its SHA-256 before anything runs; a missing file or mismatch throws, so
/// nothing is installed. A product state of 5 (installed) adds a full reinstall, so a rerun repairs
/// rather than fails.
/// </summary>
class LegacySetup{const string Product="{3D31CE5D-553D-4A28-9B1B-3AB0EFA93E2F}";static readonly string Root=AppDomain.CurrentDomain.BaseDirectory;static readonly Dictionary<string,string> Expected=new Dictionary<string,string>{{"cryptopp.txt","FE5F5F187E6E38AC2F833956FC5C4CAB2DF08797CFF07F540E4EE74F12F7EE5B"},{"FC_License.exe","D48AFD8F3BC94880DD4012ECE3B9A841AE823E8B06CAE12860631833A4D617B6"},{"OriginalSetup.exe","192D94A07B604D255BD75DCA76EE871887A6FAB59C143CE71B610CD87FA23F70"}};[DllImport("msi.dll",CharSet=CharSet.Unicode)]static extern int MsiQueryProductState(string product);static int Main(){var report=Environment.GetEnvironmentVariable("NORBEBEX_LEGACY_TEST_REPORT");var result=new Dictionary<string,object>{{"ok",false},{"productCode",Product}};int code=0;try{foreach(var file in Expected)using(var hash=SHA256.Create())using(var input=File.OpenRead(Path.Combine(Root,file.Key)))if(BitConverter.ToString(hash.ComputeHash(input)).Replace("-","")!=file.Value)throw new Exception("Setup files failed verification. Download the installer again.");string msiLog=Path.Combine(Path.GetTempPath(),"NorbeBex-Legacy-"+Guid.NewGuid()+".log");result["msiLog"]=msiLog;string repair=MsiQueryProductState(Product)==5?" REINSTALL=ALL REINSTALLMODE=vomus":"";var startInfo=new ProcessStartInfo(Path.Combine(Root,"OriginalSetup.exe"),"/s /v\"/qn /norestart"+repair+" /L*v \\\""+msiLog+"\\\"\"")
{UseShellExecute=false,CreateNoWindow=true,WorkingDirectory=Root};
// 3010 and 1641 mean success with a reboot required or started, so they count as success.
using(var process=Process.Start(startInfo)){process.WaitForExit();result["setupExitCode"]=process.ExitCode;if(process.ExitCode!=0&&process.ExitCode!=3010&&process.ExitCode!=1641)throw new Exception("Original setup failed ("+process.ExitCode+"). Log: "+msiLog);}
// A zero exit code alone is not trusted; the product must also be registered as installed.
if(MsiQueryProductState(Product)!=5)throw new Exception("Original setup did not complete. Log: "+msiLog);
string licenseFolder=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),"WelviNia");
Directory.CreateDirectory(licenseFolder);
// cryptopp.txt is renamed into a licenses subfolder, so its parent folder has to be created.
foreach(var file in Expected){if(file.Key=="OriginalSetup.exe")continue;string target=Path.Combine(licenseFolder,file.Key=="cryptopp.txt"?"licenses\\legacy-cryptopp.txt":file.Key);Directory.CreateDirectory(Path.GetDirectoryName(target));
string temporary=target+"."+Guid.NewGuid()+".tmp";
// Copying to a temporary file first means the target is never left half-written. The finally block
// deletes the temporary file if the replace or move fails.
try{File.Copy(Path.Combine(Root,file.Key),temporary);if(File.Exists(target))File.Replace(temporary,target,null);else File.Move(temporary,target);}finally{if(File.Exists(temporary))File.Delete(temporary);}}
result["ok"]=true;
}catch(Exception exception){code=1;result["message"]=exception.Message;Console.Error.WriteLine(exception.Message);}
finally{if(!String.IsNullOrEmpty(report)){try{File.WriteAllText(report,new JavaScriptSerializer().Serialize(result));}catch(Exception exception){Console.Error.WriteLine(exception.Message);code=1;}}}
// Returns 0 only when every step succeeded and any requested report was written.
return code;}}
