/*
 * Activates, validates and checks per-product licenses tied to this computer's fingerprint.
 * Activate and Validate send the key and fingerprint to a licensing server and build a LicenseFile
 * from the JSON reply. If that file verifies, they write it beside the executing assembly as
 * "<software id>.lic". Verify and ReadLicense later load that same file by software id. A license
 * passes when its SoftwareId equals the requested id and its ComputerID equals the current
 * fingerprint, and each failure path shown ends in false or null.
 */
using System;
using System.IO;
using System.Net;
using System.Reflection;
using Newtonsoft.Json.Linq;
using DorbeVan.Library.Lib1.Information;

namespace DorbeVan.License
{
	static class LicenseManager
	{
		/// <summary>
		/// Returns true only when the server gave a successful reply, the decoded license matched
		/// this computer and the file was written. Any exception gives false.
		/// </summary>
		internal static bool Activate(string licenseKey)
		{
			try
			{
				var licenseFile=ActivateServer(licenseKey);
				if(licenseFile!=null&&Verify(licenseFile.Software,licenseFile)){
					string licenseFilePath=new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName+"\\"+licenseFile.Software+".lic";
					LicenseFile.Write(licenseFilePath, licenseFile);
					return true;					
				}
			}
			catch(Exception){}
			return false;
		}
		/// <summary>
		/// Follows the same flow as Activate but calls the validate endpoint, rewriting the local
		/// license file on success.
		/// </summary>
		internal static bool Validate(string licenseKey)
		{
			try
			{
				var licenFile=ValidateServer(licenseKey);
				if(licenFile!=null&&Verify(licenFile.Software,licenFile)){
					string licenseFilePath=new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName+"\\"+licenFile.Software+".lic";
					LicenseFile.Write(licenseFilePath, licenFile);
					return true;					
				}
			}
			catch(Exception){}
			return false;
		}
		
		/// <summary>
		/// Reads "&lt;id&gt;.lic" from the assembly's folder; an exception while reading or
		/// checking it ends in false through the catch.
		/// </summary>
		internal static bool Verify(int softwareid)
		{
			try
			{
				string licenseFilePath = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName+"\\"+softwareid.ToString()+".lic";
				LicenseFile licenseFile=LicenseFile.Read(licenseFilePath);
				return Verify(softwareid,licenseFile);
			}
			catch(Exception){}
			return false;
		}	
		static bool Verify(int id,LicenseFile licenseFile)
		{
			return Verify(id,ReadLicense(licenseFile));
		}
		/// <summary>
		/// The license passes only when it is not null, the fingerprint from FingerPrint.Value is
		/// not null, the ids match and the fingerprint equals the license's ComputerID.
		/// </summary>
		static bool Verify(int id,License license)
		{
			if(license!=null)//make sure it's not null first
			{
				string signature=FingerPrint.Value();//get signature
				//check to make shure the lic has the right id, check to make sure it's not null, check to make sure signatures match
				if(signature != null && license != null && id == license.SoftwareId && signature == license.ComputerID)
				{
					return true;
				}
			}
			return false;
		}
		/// <summary>
		/// Unlike Verify(int), this has no catch, so any exception from reading or deserializing
		/// the file reaches the caller.
		/// </summary>
		internal static License ReadLicense(int id)
		{
			string licenseFilePath = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName+"\\"+id.ToString()+".lic";
			LicenseFile licenseFile=LicenseFile.Read(licenseFilePath);
			return ReadLicense(licenseFile);
		}
		/// <summary>
		/// A null file gives a null license rather than an exception.
		/// </summary>
		static License ReadLicense(LicenseFile licenseFile)
		{
			if(licenseFile!=null)
			{
				return License.Deserialize(licenseFile.Data);
			}
			return null;
		}

		
		//make url calls to server to activate or validate and return a new license file
		static LicenseFile ActivateServer(string licenseKey)
		{
			string uri = "http://api.licensing.example/";
			// The key and fingerprint are joined directly into the query string.
			string url=uri+"api/license/activate/?key="+licenseKey+"&computerid="+FingerPrint.Value();
			return GetServer(url);
		}
		static LicenseFile ValidateServer(string licenseKey)
		{
			string uri = "http://api.licensing.example/";
			string url=uri+"api/license/validate/?key="+licenseKey+"&computerid="+FingerPrint.Value();
			return GetServer(url);
		}
		
		/// <summary>
		/// Returns a LicenseFile only when the reply's "result" field is "success". Other known
		/// fields are copied by name, unknown keys are ignored, and a network, parse or conversion
		/// error gives null.
		/// </summary>
		static LicenseFile GetServer(string url)
		{
			try
			{
				{
										
					HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
					
					request.ContentLength = 0;
					request.Method = "Get";
					request.ContentType = "application/json";
					HttpWebResponse response = (HttpWebResponse)request.GetResponse ();
			        StreamReader sr = new StreamReader(response.GetResponseStream());
			        string json = sr.ReadToEnd();
			        
			        response.Close();
					
					var j = JObject.Parse(json);
					
					LicenseFile lic = new LicenseFile();
					bool success=false;
					// Numeric fields arrive as strings and are converted; for example
					// "software":"3" sets Software to 3.
					foreach (var item in j) {
				        switch(item.Key)
						{
							case "data":
								lic.Data=(string)item.Value;
								break;
							case "lockversion":
								lic.LockVersion=Convert.ToInt32((string)item.Value);
								break;
							case "software":
								lic.Software=Convert.ToInt32((string)item.Value);
								break;
							case "version":
								lic.Version=Convert.ToDouble((string)item.Value);
								break;
							case "result":
								if((string)item.Value=="success")
								{
									success=true;	
								}
								break;
						}
				    }					
					if(success){
						return lic;
					}
				}
			}
			catch(Exception){}
			return null;
			
		}
		
		
	}
}
