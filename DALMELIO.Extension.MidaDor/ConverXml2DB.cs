/*
 * Rebuilds an aggregated copy of one SQLite table after data is saved: Handler drops the
 * underscore-prefixed table, then recreates it with one row per XMMC value, JE summed and PID
 * fixed at -1. Any exception is swallowed, so failures go unreported.
 */
using DALMELIO.Core.Util;
using System;

namespace DALMELIO.Extension.MidaDor
{
    public static class ConverXml2DB
    {
        /// <summary>
        /// 重写数据持久化后操作
        /// </summary>
        public static Action<string> Handler = o =>
        {
            try
            {
                /*工程总概算(单项工程)*/
                var Name = "GCZJWJ/GCZJZC/DXGC/DWGC/CSXM/CSFBGC/ZJCS/ZJCSXM";
                // Dropping first lets the create-as-select below succeed when the handler runs
                // again.
                var str = "Drop TABLE if exists '_" + Name + "'";
                SQLiteHelper.ExecuteQuery(o, str);
                var str_sql = new System.Text.StringBuilder();
                //连接SQLite, 创建新表，并且根据合并单元格条件查询            
                str_sql.Append("create table '_GCZJWJ/GCZJZC/DXGC/DWGC/CSXM/CSFBGC/ZJCS/ZJCSXM' as ");
                str_sql.Append("select rowid as ID, Key, XMMC, sum(JE) as JE, -1 as PID, __Select ");
                str_sql.Append($"from 'GCZJWJ/GCZJZC/DXGC/DWGC/CSXM/CSFBGC/ZJCS/ZJCSXM' GROUP BY(XMMC)");
                SQLiteHelper.ExecuteQuery(o, str_sql.ToString());
            }
            catch { }
        };
    }
}
