// The host: runs UID22001ABB on a database file with name=value request fields and writes its report.
using Ixlelin.Framework;
using Ixlelin.Framework.Util;
using Ixlelin.UserPanel;
using System;
using System.IO;

for (int i = 1; i < args.Length; i++)
{
    string[] field = args[i].Split('=', 2);
    ZZGeneral.Request[field[0]] = field.Length > 1 ? field[1] : "";
}
UID22001ABB task = new UID22001ABB();
task.Trans = new ZZTrans(args[0]);
task.ZZLiveBlock = new ZZLiveBlock();
task.UID_CODE = "UID22001A";
task.ZZLOGON_ID = Environment.UserName;
task.OnInit();
task.Process();
File.WriteAllText(task.FileName + ".wxf", task.WXFLite.ToString());
