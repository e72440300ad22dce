/*
 * Counts a firm's new and total messages for one program. MesajKontrol checks the request, and
 * GetMesajSayi runs one aggregate query over firma_mesaj and genel_mesaj, then fills YeniMesaj and
 * ToplamMesaj in a FirmaMesajKontrolResult. Failures set State false through ErrSonuc and leave
 * both counts at 0.
 */
using MySql.Data.MySqlClient;
using SistemKontrol.Core.API.Requests;
using System;

namespace SistemKontrol.Core.API.Repositories
{
    public class FirmaMesajKontrolResult
    {
        public bool Success { get; set; }
        public bool State { get; set; } = true;
        public string Kod { get; set; } = "";
        public string Mesaj { get; set; } = "";
        public int YeniMesaj { get; set; }
        public int ToplamMesaj { get; set; }
    }

    public static class FirmaMesajKontrolRepository
    {
        /// <summary>
        /// Sets State false and the given Kod and Mesaj while also setting Success true; callers
        /// must test State.
        /// </summary>
        private static void ErrSonuc(FirmaMesajKontrolResult result, string AKod, string AMesaj)
        {
            result.Success = true;
            result.State   = false;
            result.Kod     = AKod;
            result.Mesaj   = AMesaj;
        }

        /// <summary>
        /// The firma_mesaj branch matches ProgramId exactly, without the 0 wildcard that the
        /// genel_mesaj branch accepts. Each firm row adds 1 to yeni when Okundu is 0 and 1 to eski
        /// when it is 1. The general branch is a single COUNT row with eski 0. For example, 2
        /// unread and 5 read firm rows plus 3 uncopied general messages give YeniMesaj 5 and
        /// ToplamMesaj 10.
        /// </summary>
        private static void GetMesajSayi(FirmaMesajKontrolResult result, FirmaMesajKontrolRequest rq)
        {
            string SQL = @"SELECT SUM(yeni) AS YeniMesaj, SUM(eski) AS OkunanMesaj
                            FROM(
		                            SELECT 
			                            'firma' AS tablo,
			                            CASE WHEN Okundu = 0 THEN 1 ELSE 0 END AS yeni,
			                            CASE WHEN Okundu = 1 THEN 1 ELSE 0 END AS eski
		                            FROM firma_mesaj 
                                    WHERE FirmaId = @FirmaId
                                    AND ProgramId = @ProgramId
		
		                            UNION ALL
		
		                            SELECT 	
			                            'genel' AS tablo,
			                            COUNT(MesajId) AS yeni, 
			                            0 AS eski
		                            FROM genel_mesaj 
		                            WHERE MesajId NOT IN (
		    							                            SELECT GenelMesajId 
										                            FROM firma_mesaj 
										                            WHERE FirmaId = @FirmaId
										                            AND GenelMesajId > 0
									                            )
		                            AND ( ProgramId = @ProgramId OR @ProgramId = 0 )
	                            ) AS toplam"; 
            // The connection and command are built outside the try, so only errors from opening
            // and executing the query are caught and logged here.
            using (MySqlConnection con = Helpers.CreateConnectionStatic())
            using (MySqlCommand Cmd = new MySqlCommand(SQL, con))
            {
                MySqlParameters.Prm(Cmd, "@FirmaId", rq.FirmaId);
                MySqlParameters.Prm(Cmd, "@ProgramId", rq.ProgramId);


                try
                {
                    con.Open();

                    using (MySqlDataReader dtr = Cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection))
                    {
                        // The COUNT branch always yields a row, so the query returns one row with
                        // numeric sums even for a firm with no messages.
                        if (dtr.HasRows)
                        {
                            dtr.Read();

                            result.Success     = true;
                            result.State       = true;
                            result.Kod         = "IslemTamam";
                            result.Mesaj       = "Firma Mesaj Sayıları Okundu.";
                            result.YeniMesaj   = Helpers.SafeInt(dtr["YeniMesaj"], 0);
                            // The total is new plus read; firm rows whose Okundu is neither 0 nor
                            // 1 count in neither sum.
                            result.ToplamMesaj = Helpers.SafeInt(dtr["YeniMesaj"], 0) + Helpers.SafeInt(dtr["OkunanMesaj"], 0);
                        }
                    }
                }
                catch (Exception Err)
                {
                    Helpers.ToolHatalogInsert("FirmaMesajKontrolRepository", "firma_mesaj/genel_mesaj", SQL, Err.Message, "GetMesajSayi");
                    ErrSonuc(result, "HataliIslem", "Firma Mesaj Sayısı Okunurken Hata Oluştu! HATA : " + Err.Message);
                }
            }
        }

        public static FirmaMesajKontrolResult MesajKontrol(FirmaMesajKontrolRequest? request)
        {
            FirmaMesajKontrolResult result = new FirmaMesajKontrolResult();

            if (request == null)
            {
                ErrSonuc(result, "EksikVeri", "Eksik Veri");
                return result;
            }

            GetMesajSayi(result, request);

            return result;
        }
    }
}
