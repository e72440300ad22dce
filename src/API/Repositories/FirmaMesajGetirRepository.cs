/*
 * Returns a firm's message list. FirmaMesajlar checks the request and passes it to GetMesajList,
 * which reads firm-specific and general messages in one query and fills a FirmaMesajGetirResult
 * with MesajVeri entries. Errors are logged together with the SQL text and reported through State
 * false with Kod HataliIslem, while Success is set true, as in the other repositories.
 */
using MySql.Data.MySqlClient;
using SistemKontrol.Core.API.Requests;
using System;
using System.Collections.Generic;

namespace SistemKontrol.Core.API.Repositories
{
    /// <summary>
    /// Result sent back to the caller; MesajList starts empty and is replaced only when the query
    /// succeeds.
    /// </summary>
    public class FirmaMesajGetirResult
    {
        public bool Success { get; set; }
        public bool State { get; set; } = true;
        public string Kod { get; set; } = "";
        public string Mesaj { get; set; } = "";
        public int FirmaId { get; set; }
        public List<MesajVeri> MesajList { get; set; } = new List<MesajVeri>();
    }

    /// <summary>
    /// One message row with every column converted to text except Okundu; MesajTipi is firma or
    /// genel and tells which table MesajId came from.
    /// </summary>
    public class MesajVeri
    {
        public string MesajId { get; set; } = "";
        public string MesajTipi { get; set; } = "";
        public string MesajTarih { get; set; } = "";
        public string MesajKonu { get; set; } = "";
        public string MesajIcerik { get; set; } = "";
        public string UrlAdi { get; set; } = "";
        public string UrlAdres { get; set; } = "";
        public int Okundu { get; set; }
        public string OkumaTarih { get; set; } = "";
    }

    public static class FirmaMesajGetirRepository 
    {
        /// <summary>
        /// Sets State false and the given Kod and Mesaj while also setting Success true, so callers
        /// detect failure through State.
        /// </summary>
        private static void ErrSonuc(FirmaMesajGetirResult result, string AKod, string AMesaj)
        {
            result.Success = true;
            result.State   = false;
            result.Kod     = AKod;
            result.Mesaj   = AMesaj;
        }

        /// <summary>
        /// Merges the firm's firma_mesaj rows with genel_mesaj rows not yet copied to this firm,
        /// newest first by MesajTarih. A ProgramId of 0 disables the program filter on both
        /// branches, but the NOT IN list ignores the program, so a general message copied under any
        /// program is left out. General rows always come back unread, with no read date.
        /// </summary>
        private static void GetMesajList(FirmaMesajGetirResult result, FirmaMesajGetirRequest rq)
        {
            List<MesajVeri> list = new List<MesajVeri>();

            string SQL = @"SELECT MesajTipi, MesajId, MesajTarih, Konu,
	                            Mesaj, UrlAdi, UrlAdres, Okundu, OkumaTarih
                            FROM(
		                            SELECT 'firma' AS MesajTipi, MesajId,
			                            MesajTarih, Konu, Mesaj, UrlAdi, UrlAdres, Okundu, OkumaTarih
                                    FROM firma_mesaj
                                    WHERE FirmaId   = @FirmaId
                                    AND ( ProgramId = @ProgramId OR @ProgramId = 0 )
                            
		                            UNION ALL
		
		                            SELECT 'genel' AS MesajTipi, MesajId,
			                            Tarih AS MesajTarih, Konu, Mesaj, UrlAdi, UrlAdres, 0 AS Okundu,
			                            CAST(NULL AS DATETIME) AS OkumaTarih
		                            FROM genel_mesaj 
		                            WHERE MesajId NOT IN (
		    							                            SELECT GenelMesajId 
										                            FROM firma_mesaj 
										                            WHERE FirmaId = @FirmaId
										                            AND GenelMesajId > 0
									                            )
		                            AND ( ProgramId = @ProgramId OR @ProgramId = 0 )
	                            ) 
                            AS msj
                            ORDER BY msj.MesajTarih DESC ";
            try
            {
                using (MySqlConnection con = Helpers.CreateConnectionStatic())
                using (MySqlCommand Cmd = new MySqlCommand(SQL, con))
                {
                    MySqlParameters.Prm(Cmd, "@FirmaId", rq.FirmaId);
                    MySqlParameters.Prm(Cmd, "@ProgramId", rq.ProgramId);
                    con.Open();

                    using (MySqlDataReader dtr = Cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection))
                    {
                        while (dtr.Read())
                        {
                            list.Add(new MesajVeri
                            {
                                MesajId    = Helpers.SafeStr(dtr["MesajId"], ""),
                                MesajTipi  = Helpers.SafeStr(dtr["MesajTipi"], ""),
                                MesajTarih = Helpers.SafeStr(dtr["MesajTarih"], ""),
                                MesajKonu  = Helpers.SafeStr(dtr["Konu"], ""),
                                MesajIcerik= Helpers.SafeStr(dtr["Mesaj"], ""),
                                UrlAdi     = Helpers.SafeStr(dtr["UrlAdi"], ""),
                                UrlAdres   = Helpers.SafeStr(dtr["UrlAdres"], ""),
                                Okundu     = Helpers.SafeInt(dtr["Okundu"], 0),
                                OkumaTarih = Helpers.SafeStr(dtr["OkumaTarih"], "")
                            });
                        }

                        // Success is set even when no row matched, which leaves an empty
                        // MesajList.
                        result.Success   = true;
                        result.State     = true;
                        result.Kod       = "IslemTamam";
                        result.Mesaj     = "Firma Gelen Mesajlar Okundu";
                        result.FirmaId   = rq.FirmaId;
                        result.MesajList = list;
                    }
                }
            }
            catch (Exception Err)
            {
                // The SQL text goes into the error log along with the message; MesajList keeps its
                // empty default because list is assigned only on success.
                Helpers.ToolHatalogInsert("FirmaMesajRepository", "firma_mesaj", SQL, Err.Message, "GetMesajList");
                ErrSonuc(result, "HataliIslem", "Firma Gelen Mesajlar Okunurken Hata Oluştu! HATA : " + Err.Message);
            }
        }

        /// <summary>
        /// A null request returns EksikVeri rather than throwing.
        /// </summary>
        public static FirmaMesajGetirResult FirmaMesajlar(FirmaMesajGetirRequest? request)
        {
            FirmaMesajGetirResult result = new FirmaMesajGetirResult();

            if (request == null)
            {
                ErrSonuc(result, "EksikVeri", "Eksik Veri");
                return result;
            }

            GetMesajList(result, request);

            return result;
        }
    }
}
