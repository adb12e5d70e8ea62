/*
 * Copies old RASH_ settings from a Windows registry key into Unity PlayerPrefs once at startup.
 * Initialize reads the key's values into a list, and Import filters and writes them, then sets a
 * marker preference that turns any later import into a no-op.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

public static class RashLegacyPreferences
{
 const string Marker = "RASH_IMPORTED_LEGACY_PRODUCT_V1";
 [DllImport("advapi32.dll", EntryPoint="RegOpenKeyExW", CharSet=CharSet.Unicode)] static extern int RegOpenKeyExW(IntPtr root,string path,uint options,int access,out IntPtr key);
 [DllImport("advapi32.dll", EntryPoint="RegEnumValueW", CharSet=CharSet.Unicode)] static extern int RegEnumValueW(IntPtr key,uint index,StringBuilder name,ref uint nameSize,IntPtr reserved,out uint type,byte[] data,ref uint dataSize);
 [DllImport("advapi32.dll", EntryPoint="RegCloseKey")] static extern int RegCloseKey(IntPtr key);
[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterAssembliesLoaded)]
static void Initialize()
{
 // Skipped in batch mode and when RashStandaloneSmoke.Active is set; any failure is only logged,
 // so startup continues.
 if(Application.isBatchMode||RashStandaloneSmoke.Active)return;
 try{Import(ReadWindowsPreferences(@"Software\DefaultCompany\Rash3D_Unity"),Marker);}
 catch(Exception error){Debug.LogWarning("Legacy preferences import could not complete: "+error.GetType().Name);}
}
 public static int Import(IEnumerable<KeyValuePair<string,object>> source,string marker)
 {
  if(PlayerPrefs.GetInt(marker,0)==1)return 0;
  int imported=0;
  if(source!=null)foreach(KeyValuePair<string,object> item in source)
  {
   // A trailing _h plus digits is dropped, so RASH_VOLUME_h123 becomes RASH_VOLUME; keys that
   // already exist are never overwritten.
   string name=item.Key; int hash=name.LastIndexOf("_h",StringComparison.Ordinal); uint ignored;
   if(hash>=0&&uint.TryParse(name.Substring(hash+2),out ignored))name=name.Substring(0,hash);
   if(!name.StartsWith("RASH_",StringComparison.Ordinal)||PlayerPrefs.HasKey(name))continue;
   object value=item.Value;
   // Ints are stored as ints, and strings and UTF-8-decoded byte arrays are stored as strings with
   // trailing NULs trimmed; other types are skipped and not counted.
   if(value is int)PlayerPrefs.SetInt(name,(int)value);
   else if(value is string)PlayerPrefs.SetString(name,((string)value).TrimEnd('\0'));
   else if(value is byte[])PlayerPrefs.SetString(name,Encoding.UTF8.GetString((byte[])value).TrimEnd('\0'));
   else continue;
   imported++;
  }
  // The marker is set even when nothing was imported or the source was null.
  PlayerPrefs.SetInt(marker,1); PlayerPrefs.Save();
  Debug.Log("RASH_LEGACY_PREFERENCES_IMPORTED: "+imported);
  return imported;
 }
 public static List<KeyValuePair<string,object>> ReadWindowsPreferences(string path)
 {
  var preferences=new List<KeyValuePair<string,object>>(); IntPtr key;
  int status=RegOpenKeyExW(new IntPtr(unchecked((int)0x80000001)),path,0,131097,out key);
  // Status 2 returns an empty list; any other failure throws, which Initialize logs.
  if(status==2)return preferences; if(status!=0)throw new InvalidOperationException("Legacy preference read failed: "+status);
  try
  {
   byte[] data=new byte[65536]; uint index=0;
   while(true)
   {
    var name=new StringBuilder(16384); uint nameSize=16384,type,dataSize=(uint)data.Length;
    status=RegEnumValueW(key,index,name,ref nameSize,IntPtr.Zero,out type,data,ref dataSize);
    // Status 259 ends the enumeration. Status 234 enlarges the buffer and retries the same index,
    // because index is not advanced.
    if(status==259)break; if(status==234){data=new byte[Math.Max((int)dataSize,data.Length*2)];continue;}
    if(status!=0)throw new InvalidOperationException("Legacy value read failed: "+status);
    object value=null;
    // Only a 4-byte type 4 value, type 1 text read as UTF-16 and type 3 bytes are kept; other
    // values are skipped but still advance the index.
    if(type==4&&dataSize==4)value=BitConverter.ToInt32(data,0);
    else if(type==1)value=Encoding.Unicode.GetString(data,0,(int)dataSize).TrimEnd('\0');
    else if(type==3){byte[] bytes=new byte[(int)dataSize];Array.Copy(data,bytes,(int)dataSize);value=bytes;}
    if(value!=null)preferences.Add(new KeyValuePair<string,object>(name.ToString(),value));
    index++;
   }
  }
  finally{RegCloseKey(key);}
  return preferences;
 }
}
