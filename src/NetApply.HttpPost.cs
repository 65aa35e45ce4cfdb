using System;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using AppCenter;

class ReportManager
{
    /// <summary>
    /// Numeric codes run 1, 2, then 4 through 8, so no member has the value 3; ReportData takes a
    /// plain int rather than this enum.
    /// </summary>
    public enum ReportType
    {
        eStart = 1,
        eLogin,
        eStartUp = 4,
        eCompleteUp,
        eStartDown,
        eCompleteDown,
        eErr
    }
    private static ReportManager instance = null;
    private ReportManager()
    {
    }
    /// <summary>
    /// Creates the single instance on first read and returns that same object on every later read.
    /// </summary>
    public static ReportManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new ReportManager();
            }
            return instance;
        }
    }
    /// <summary>
    /// Encodes to UTF-8 and decodes back, so ordinary text comes out unchanged and any unpaired
    /// surrogate becomes the U+FFFD replacement character.
    /// </summary>
    private static string get_utf8(string unicodeString)
    {
        UTF8Encoding utf8 = new UTF8Encoding();
        Byte[] encodedBytes = utf8.GetBytes(unicodeString);
        String decodedString = utf8.GetString(encodedBytes);
        return decodedString;
    }
    private static string GenerateMD5(string txt)
    {
        using (MD5CryptoServiceProvider mdf = new MD5CryptoServiceProvider())
        {
            // BitConverter gives "AB-CD-..." form; stripping hyphens and lowering yields 32
            // lowercase hex digits.
            return BitConverter.ToString(mdf.ComputeHash(Encoding.GetEncoding("utf-8").GetBytes(txt))).Replace("-", "").ToLower();
        }
    }
    /// <summary>
    /// Any exception while building or sending the request ends the method silently, so callers
    /// never learn whether a report arrived.
    /// </summary>
    private async void PostData(string Body, string MD5)
    {
        string uri = "https://report.example/commonReport/report";
        using var client = new System.Net.Http.HttpClient();
        System.Net.Http.HttpResponseMessage response = new System.Net.Http.HttpResponseMessage();
        try
        {
            System.Net.Http.HttpContent content = new System.Net.Http.StringContent(get_utf8(Body), Encoding.UTF8);
            content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/xml");
            content.Headers.Add("sign", MD5);
            content.Headers.Add("projectId", "NetApply");
            content.Headers.Add("businessId", "AppCenter");
            response = await client.PostAsync(uri, content);
        }
        catch (System.Net.Http.HttpRequestException)
        {
            return;
        }
        catch (System.Exception)
        {
            return;
        }

        string result = await response.Content.ReadAsStringAsync();
        response.Dispose();
    }
    public void ReportData(int ReportType, string code)
    {
        DateTime dt = DateTime.Now;
        dt = dt.ToLocalTime();
        string begintime = dt.ToString();
        string guid = SingleInstanceApplication.Guid;
        string order = SingleInstanceApplication.Order;
        string keDouID = SingleInstanceApplication.KeDouID;
        string localType = SingleInstanceApplication.LocalType.ToString();
        string mac = SingleInstanceApplication.Mac;
        // Tab-separated record: time, guid, order, keDouID, localType and mac, then three empty
        // fields; for type 2 and code "ok" it ends "\t\t\t\t2\tok".
        string MD5text = begintime + "\t" + guid + "\t" + order + "\t" + keDouID + "\t" + localType + "\t" + mac + "\t" + "\t" + "\t" + "\t";
        MD5text = MD5text + ReportType.ToString();
        MD5text = MD5text + "\t";
        MD5text = MD5text + code;
        // The key brackets the "|"-joined project, business and record, so the receiver can only
        // recompute this sign with the same key.
        string signtext = "YOUR_SIGN_KEY" + "NetApply" + "|" + "AppCenter" + "|" + MD5text + "YOUR_SIGN_KEY";
        string md5code = GenerateMD5(get_utf8(signtext));
        md5code = md5code.ToUpper();

        // PostData returns void, so this call does not wait and ReportData returns before the
        // request completes.
        PostData(MD5text, md5code);
    }
}
