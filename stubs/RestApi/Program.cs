// Stand-in for the document system's REST API, as far as DOCGEN calls it: signature images.
// GET API/GetUnterschriftAsBase64ByMitarbeiternr?MaNr=N with "Authorization: Bearer KEY" gives the
// Base64 of the file N.png in the image folder as a JSON string; 401 for a wrong key, 404 when
// there is no such file. Settings: DOCGEN_API_PORT (5080), DOCGEN_API_KEY, DOCGEN_API_BILDER.
using System.Net;
using System.Text;

string port = Environment.GetEnvironmentVariable("DOCGEN_API_PORT") ?? "5080";
string key = Environment.GetEnvironmentVariable("DOCGEN_API_KEY") ?? "";
string folder = Environment.GetEnvironmentVariable("DOCGEN_API_BILDER") ?? ".";
HttpListener listener = new HttpListener();
listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
listener.Start();
Console.WriteLine("REST API stand-in on 127.0.0.1:" + port);
while (true)
{
  HttpListenerContext context = await listener.GetContextAsync();
  HttpListenerResponse response = context.Response;
  string file = Path.Combine(folder, Path.GetFileName(context.Request.QueryString["MaNr"] ?? "") + ".png");
  if (context.Request.Headers["Authorization"] != "Bearer " + key || key == "")
  {
    response.StatusCode = 401;
  }
  else if (context.Request.Url!.AbsolutePath != "/API/GetUnterschriftAsBase64ByMitarbeiternr" || !File.Exists(file))
  {
    response.StatusCode = 404;
  }
  else
  {
    byte[] body = Encoding.UTF8.GetBytes("\"" + Convert.ToBase64String(File.ReadAllBytes(file)) + "\"");
    response.ContentType = "application/json";
    response.OutputStream.Write(body);
  }
  response.Close();
}
