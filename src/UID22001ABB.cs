/*
 * Builds a report data set for UID22001A. It first declares header variables, mostly captions plus
 * the logon ID and current time, on one Wxf object. It then loads the query definition QDD22001A
 * and adds a where-clause for each mapped request field. Finally it runs the resulting SQL and
 * copies every result row into the same Wxf. Variables, column declarations and rows must reach
 * that Wxf in this order, and the caller reads the filled object through the WXFLite property.
 */
using Dot.StreamObject;
using Ixlelin.Framework;
using System;
using Ixlelin.Framework.Util;

namespace Ixlelin.UserPanel
{
    public class UID22001ABB: BBTask
    {
        /// <summary>
        /// Tag passed to every ZZTrace.Debug call made in Process.
        /// </summary>
        private const string ZFILE_NAME = "UID22001ABB";
        private ZZQLite objZZQLite;
        private ZZDataPermission _DataPermission = new ZZDataPermission();

        private string _FileName = "UID22001A";
        private XConvert _Convert = new XConvert();

        private Wxf _WXFLite = new Wxf();
        private ZZCaptions _Captions = new ZZCaptions();

        public UID22001ABB()
        {
        }

        public override void OnInit()
        {

        }
        public override void Process()
        {
            _Captions.ZZLiveBlock = this.ZZLiveBlock;
            _Captions.DbName = this.Trans.DbName;

            _Convert.ZZLiveBlock = this.ZZLiveBlock;
            _Convert.Trans = this.Trans;


            _WXFLite.XDeclareStart();


            _WXFLite.Variable("Variables.ZZCOMP_CODE", _Captions.Caption("lbl_ZZCOMP_CODE"));
            _WXFLite.Variable("Variables.ZZUID_CODE", "UID22001A");

            _WXFLite.Variable("Variables.ZZLOGON_ID", ZZLOGON_ID);
            // Uses the current local time, so a run at 9:05:07 PM gives a value like "2024-03-01
            // 21:05:07" in 24-hour form.
            _WXFLite.Variable("Variables.ZZDATE_TIME", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            _WXFLite.Variable("Variables.ZZUID_TITLE", _Captions.Caption("lbl_UID22001A"));


            _WXFLite.Variable("Variables.ZZCONTINUE", _Captions.Caption("lbl_ZZCONTINUE"));
            _WXFLite.Variable("Variables.ZZFINISH", _Captions.Caption("lbl_ZZFINISH"));
            _WXFLite.Variable("Variables.ZZRANGE_FM", _Captions.Caption("lbl_ZZRANGE_FM"));
            _WXFLite.Variable("Variables.ZZRANGE_TO", _Captions.Caption("lbl_ZZRANGE_TO"));

            _WXFLite.Variable("Variables.ZZPRINT_DATE", _Captions.Caption("lbl_ZZPRINT_DATE"));
            _WXFLite.Variable("Variables.ZZPRINT_TIME", _Captions.Caption("lbl_ZZPRINT_TIME"));

            // DateTime.MinValue is 0001-01-01 and the format keeps 1900 as literal text, so this
            // variable is always "1900-01-01", typed as datetime.
            _WXFLite.Variable("Variables.DateTime_MinValue", DateTime.MinValue.ToString("1900-MM-dd"), "datetime");
            _WXFLite.Variable("XCaption.Page_No", _Captions.Caption(UID_CODE, "lbl_Page_No"));
            _WXFLite.Variable("ZZAsyncWxfPage", "True");


            objZZQLite = new ZZQLite();
            QueryRows queryRows = new QueryRows(Trans);

            ZZSQLStatement objZSQLStatement = new ZZSQLStatement();
            objZSQLStatement.Trans = this.Trans;
            objZSQLStatement.ZZLiveBlock = ZZLiveBlock;

            ZZRefx objRefx = new ZZRefx();
            objRefx.UGET_CODE = "QDD22001A";
            objRefx.Trans = this.Trans;
            // Refx must run before USQL_CODE and Ref_Mapping are read below.
            objRefx.Refx();

            ZZTrace.Debug(ZFILE_NAME, objRefx.USQL_CODE);

            objZSQLStatement.UID_CODE = UID_CODE;
            objZSQLStatement.Process(objRefx.USQL_CODE);
            // Replaces the ZZQLite created earlier with the statement's own instance, so the
            // where-clauses and Make act on the loaded SQL.
            objZZQLite = objZSQLStatement.oZZQLite;
            objZZQLite.ZZLiveBlock = ZZLiveBlock;            

            string strContrl = "";

            foreach (ZZMapping item in objRefx.Ref_Mapping)
            {
                // The control name uses the access table and column, while the filter uses
                // TABLE_NAME and COLUMN_NAME. A mapping with access names A and B reads control
                // "Txt_A_B".
                strContrl = "Txt_" + item.ACCESS_TABLE_NAME + "_" + item.ACCESS_COLUMN_NAME;
                ZZTrace.Debug(ZFILE_NAME, strContrl);

                ZZTrace.Debug(ZFILE_NAME, item.COLUMN_NAME + ZZGeneral.XRequest(strContrl));

                _WXFLite.Variable("XWhere." + item.TABLE_NAME + "." + item.COLUMN_NAME, ZZGeneral.XRequest(strContrl));
                objZZQLite.AddXWhereClause(item.TABLE_NAME, item.COLUMN_NAME, ZZGeneral.XRequest(strContrl));
            }

            // Runs only after every where-clause is added, because SQLStatement is read straight
            // after.
            objZZQLite.Make();
            string strSQLStatement = objZZQLite.SQLStatement;
            ZZTrace.Debug(ZFILE_NAME, strSQLStatement);
            queryRows.CommandText = strSQLStatement;
            queryRows.Open();
            _Captions.ZZLiveBlock = this.ZZLiveBlock;


            foreach (AttributeMapping item in objZZQLite.AttributeMappings)
            {
                // The mapping's caption is used as the lookup key and then replaced by the
                // translated text before the column is declared.
                item.Caption = _Captions.Caption(this.UID_CODE, item.Caption);
                _WXFLite.XDeclare(item);
            }

            // Closes the column declarations before any row is added.
            _WXFLite.XDeclareFinal();

            while (!queryRows.EOF)
            {
                
                _WXFLite.AddNew();

                int ci = 0;
                // Query columns are read by position, so the i-th result column is written to the
                // i-th mapping and the two orders must match.
                foreach (AttributeMapping item in objZZQLite.AttributeMappings)
                {
                    _WXFLite[item.Name] = queryRows[ci];
                    ci++;
                }
                _WXFLite.Update();
                
                // Advances the cursor, and the loop stops once EOF is reached, so an empty result
                // adds no rows.
                queryRows.MoveNext();
            }

            ZZTrace.Debug(ZFILE_NAME, "==**==");

        }
        /// <summary>
        /// Exposes the filled Wxf to the caller once Process has run.
        /// </summary>
        public Wxf WXFLite { get { return _WXFLite; } set { _WXFLite = value; } }
        public string FileName { get { return _FileName; } set { _FileName = value; } }
    }
}
