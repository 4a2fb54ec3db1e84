/*
 * A static client for an HTTP service that answers in JSON. Init stores the service URL, API URL
 * and API key in static fields that the other calls read, so it has to run first. Each request
 * builds a query-string URL and passes it to GetResponse, which fetches the text through
 * HttpEngine.GetData and turns it into a ResponseResult. Callers treat state 1 as success and read
 * data; any other state means they copy the server's error. Auth checks API keys and tokens and
 * creates tokens. InspectionActFactory uses a token to fetch one act with its steps, list act
 * summaries, or build an edit-page link. Failures come back through the out error string, with a
 * null, false or empty result.
 */
using LANBEREX.Shared;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using WelneLin.Libs;
using Newtonsoft.Json;
using DRADELIN.Base.Common.Utils.Cloning;
using DRADELIN.Base.Common.Utils.Json;
using Newtonsoft.Json.Linq;

namespace LANBEREX.InterOp
{
  public class Api
  {
    /// <summary>
    /// The reply format every call reads. Newtonsoft fills the object-typed data field with the
    /// parsed JSON value, such as a JObject, a JArray or a primitive.
    /// </summary>
    public class ResponseResult
    {
      public int state;
      public object data;
      public string error = "";
    }

    #region Auth

    public class Auth
    {
      /// <summary>
      /// Takes the URL and key as arguments instead of the stored ones, so it does not depend on
      /// Init. The error is chosen in this order: a message from GetResponse first, then the
      /// server's error when state is not 1, then a fixed fallback when no reply was parsed.
      /// </summary>
      public static bool CheckApiToken(string apiUrl,string apiToken, out string error)
      {
        error = "";
        var result = false;
        var res = GetResponse(apiUrl + "auth.ashx?apiKey=" + apiToken + "&operation=check_apiKey", out error);
        if (res != null)
        {
          result = (res.state == 1);
          if (!result && string.IsNullOrEmpty(error))
          {
            error = res.error;
          }
        }
        else if (string.IsNullOrEmpty(error))
        {
          error = "check apiToken unknown error";
        }
        return result;
      }

      /// <summary>
      /// Uses the same error order as CheckApiToken but reads the stored ApiUrl and ApiToken.
      /// </summary>
      public static bool CheckToken(Guid token, out string error)
      {
        error = "";
        var result = false;
        var res = GetResponse(ApiUrl + "auth.ashx?apiKey=" + ApiToken + "&operation=check_token&token="+token.ToString(),out error);
        if (res != null)
        {
          result = (res.state==1);
          if (!result && string.IsNullOrEmpty(error))
          {
            error = res.error;
          }
        }
        else if(string.IsNullOrEmpty(error))
        {
          error = "check token unknown error";
        }
        return result;
      }

      public static Guid CreateToken(string userId, string userName, out string error)
      {
        error = "";
        var result = Guid.Empty;
        // A null userId or userName is sent as an empty string. Both values are URL-escaped.
        var res = GetResponse(ApiUrl + "auth.ashx?apiKey=" + ApiToken + "&operation=create_token&userId=" + Uri.EscapeDataString(userId ?? "") + "&userName=" + Uri.EscapeDataString(userName ?? ""), out error);
        if (res != null)
        {
          if (res.state == 1)
          {
            try
            {
              // A null data throws here, and so does a string that is not a GUID. Both cases are
              // caught and return Guid.Empty, so callers can test the result against Guid.Empty.
              result = new Guid(res.data.ToString());
            }
            catch
            {
              result = Guid.Empty;
              error = "invalid token format";
            }
          }
          else
          {
            error = res.error;
          }
        }
        else if (string.IsNullOrEmpty(error))
        {
          error = "create token unknown error";
        }
        return result;
      }
    }

    #endregion

    #region InspectionActs

    /// <summary>
    /// Every field is a string, so values pass through exactly as the server formatted them.
    /// </summary>
    public class ActInfo : ICloneable<ActInfo>, System.ICloneable
    {
      public string DocKey = "";
      public string CreationTime = "";
      public string UserExternalCode = "";
      public string UserId = "";
      public string UserTitle = "";
      public string Vin = "";
      public string GosNumber = "";
      public string AutoString = "";
      public string MaxStepNumber = "";
      public string CurrentStepNumber = "";
      /// <summary>
      /// JsonIgnore keeps serializers that honour it from reading this property, whose getter
      /// itself serializes the object.
      /// </summary>
      [JsonIgnore]
      public ActInfo Clone
      {
        get
        {
          return (((System.ICloneable)this).Clone() as ActInfo);
        }
      }

      /// <summary>
      /// Makes the copy through a JSON round trip, so only serializable fields carry over.
      /// </summary>
      object System.ICloneable.Clone()
      {
        return JsonExtension.Deserialize<ActInfo>(JsonExtension.Serialize<ActInfo>(this), null);
      }
    }

    public class Act
    {
      public long UserId = 0;

      public int TotalPhotosCount = 0;

      public double TotalReplacementSumm = 0;

      public double TotalDamagesSumm = 0;

      public int BodyDamagesCount = 0;

      public int AggregatesDamagesCount = 0;

      public Guid DocKey = Guid.Empty;

      public string UserTitle = "";
			
			public string UserExternalCode = "";

      /// <summary>
      /// These dates and the -1 step numbers stay in place when the JSON lacks the matching
      /// members.
      /// </summary>
      public DateTime CreationTime = new DateTime(1900,1,1);

      public DateTime UpdateTime = new DateTime(1900,1,1);

      public int CurrentStepNumber = -1;

      public int MaxStepNumber = -1;

      public List<Step> Steps = new List<Step>();
     
      public string Vin="";

			public string GosNumber = "";

			public string AutoString = "";

			public string BodyType = "";
    }

    public class InspectionActFactory
    {
      /// <summary>
      /// Maps each array element to a typed step by its StepNumber: 0 becomes Step_Base, 1
      /// Step_Body, 2 Step_Salon and 3 Step_Result. Elements that are not objects are skipped, and
      /// so are those whose StepNumber is missing, negative, not an integer or above 3. Returns
      /// null for empty input, when no step is recognized, or on any exception, whose message goes
      /// into error.
      /// </summary>
      private static List<Step> ParseSteps(string stepsData, out string error)
      {
        error = "";
        List<Step> result = null;
        if (!string.IsNullOrEmpty(stepsData))
        {
          try
          {
            var o = JsonConvert.DeserializeObject(stepsData);
            if (o is JArray)
            {
              foreach (var obj in (o as JArray))
              {
                if (obj is JObject)
                {
                  var sn = (obj as JObject).GetValue("StepNumber");
                  int stepNumber = -1;
                  // An integer token prints as text like "2" and parses. A value such as 2.5 fails
                  // TryParse and the element is skipped.
                  if (sn != null && int.TryParse(sn.ToString(), out stepNumber) && stepNumber >= 0)
                  {
                    Step st = null;

                    switch (stepNumber)
                    {
                      case 0:
                        st = JsonConvert.DeserializeObject(obj.ToString(), typeof(Step_Base)) as Step_Base;
                        break;
                      case 1:
                        st = JsonConvert.DeserializeObject(obj.ToString(), typeof(Step_Body)) as Step_Body;
                        break;
                      case 2:
                        st = JsonConvert.DeserializeObject(obj.ToString(), typeof(Step_Salon)) as Step_Salon;
                        break;
                      case 3:
                        // Step 3 reads only OtherSteps.Step_Body. That object is wrapped in
                        // brackets so ParseSteps can parse it recursively, and the first step it
                        // yields becomes the Step_Body entry. If nothing parses, no Step_Result is
                        // added.
                        var os = (obj as JObject).GetValue("OtherSteps");
                        if (os != null && os is JObject)
                        {
                          var sb = (os as JObject).GetValue("Step_Body");
                          if (sb != null)
                          {
                            var sbs = ParseSteps("[" + sb.ToString() + "]", out error);
                            if (sbs != null && sbs.Count > 0)
                            {
                              st = new Step_Result();
                              (st as Step_Result).OtherSteps.Add("Step_Body", sbs[0]);
                            }
                          }
                        }
                        break;
                    }

                    if (st != null)
                    {
                      if (result == null)
                      {
                        result = new List<Step>();
                      }
                      result.Add(st);
                    }
                  }
                }
              }
            }
            if (result != null && result.Count > 0)
            {
              // OrderBy is stable, so steps sent in the order 2, 0, 1 come out as 0, 1, 2, and
              // equal numbers keep their input order.
              result = result.OrderBy(x => x.StepNumber).ToList();
            }
          }
          catch (Exception ex)
          {
            error = ex.Message;
            result = null;
          }
        }
        return result;
      }

      public static Act GetAct(Guid token, string id, out string error)
      {
        Act result = null;
        error = "";
        // Sends the user token rather than the API key.
        var res = GetResponse(ApiUrl + "idoc.ashx?token=" + token.ToString() + "&operation=get&key=" + id, out error);
        if (res != null)
        {
          if (res.state == 1)
          {
            try
            {
              var jsonSettings = new JsonSerializerSettings();
              jsonSettings.Culture = System.Globalization.CultureInfo.InvariantCulture;
              // Dates in the payload must read day.month.year hours:minutes under the invariant
              // culture; other shapes throw and are reported as a conversion failure.
              jsonSettings.DateFormatString = "dd.MM.yyyy HH:mm";
              result = (Act)JsonConvert.DeserializeObject(res.data.ToString(), typeof(Act), jsonSettings);
              // Newtonsoft matches member names regardless of case, so the plain pass may already
              // fill Steps from "steps". That list is replaced only when ParseSteps returns a
              // typed list. A step-parsing failure leaves its message in error even though the act
              // is still returned.
              if (result != null && res.data is JObject)
              {
                var st = (res.data as JObject).GetValue("steps");
                if (st != null)
                {
                  var steps = ParseSteps(st.ToString(), out error);
                  if (steps != null)
                  {
                    result.Steps = steps;
                  }
                }
              }
            }
            catch (Exception ex)
            {
              result = null;
              error = "convert json to object fail (" + ex.Message + ")";
            }
          }
          else
          {
            error = res.error;
            result = null;
          }
        }
        else if (string.IsNullOrEmpty(error))
        {
          error = "getAct unknown error";
          result = null;
        }
        return result;
      }

      /// <summary>
      /// Makes no request. It appends add.aspx under ServiceUrl and adds a slash if one is missing.
      /// Before Init, ServiceUrl is empty and so is the result.
      /// </summary>
      public static string GetActEditUrl(string id, Guid token)
      {
        var result = ServiceUrl;
        if (!string.IsNullOrEmpty(result))
        {
          if (!result.EndsWith("/"))
          {
            result += "/";
          }
          result += "add.aspx?id=" + id + "&token=" + token.ToString();
        }
        return result;
      }

      /// <summary>
      /// Returns an empty list when state is 1 but data is not an array, and null on any failure.
      /// Each element is cast to JObject, so one element that is not an object makes the whole
      /// result null. The filter is sent as given.
      /// </summary>
      public static List<ActInfo> GetActObjects(Guid token, string filter, out string error)
      {
        var result = new List<ActInfo>();
        var res = GetResponse(ApiUrl + "idoc.ashx?token=" + token.ToString() + "&operation=getObjects&filter=" + filter, out error);
        if (res != null)
        {
          if (res.state == 1)
          {
            try
            {
              if(res.data is JArray)
              {
                foreach (var io in (res.data as JArray))
                {
                  var item = (ActInfo)JsonConvert.DeserializeObject(((JObject)io).ToString(), typeof(ActInfo));
                  if (item != null)
                  {
                    result.Add(item);
                  }
                }
              }
            }
            catch
            {
              result = null;
              error = "convert json to object fail";
            }
          }
          else
          {
            error = res.error;
            result = null;
          }
        }
        else if (string.IsNullOrEmpty(error))
        {
          error = "getActObjects unknown error";
          result = null;
        }
        return result;
      }
    }

    #endregion

    /// <summary>
    /// Process-wide settings written only by Init and read by every request; they stay empty until
    /// Init runs.
    /// </summary>
    private static string ServiceUrl = "";

    private static string ApiUrl = "";

    private static string ApiToken = "";

    

    public static ResponseResult GetResponse(string url,out string error)
    {
      ResponseResult result = null;
      error = "";
      // When GetData yields null, error stays empty and the result is null, which is why each
      // caller supplies its own unknown-error message.
      var str = HttpEngine.GetData(url, null, null);
      if(str!=null)
      {
        try
        {
          result = (ResponseResult)JsonConvert.DeserializeObject(str, typeof(ResponseResult));
          if (result == null)
          {
            error = "json convert fail";
          }
        }
        catch(Exception ex)
        {
          error = ex.Message;
        }
      }
      return result;
    }

    /// <summary>
    /// Nothing is validated. ApiUrl is joined directly to "auth.ashx" or "idoc.ashx", so it needs
    /// its own trailing separator; ServiceUrl gets one added in GetActEditUrl.
    /// </summary>
    public static void Init(string serviceUrl,string apiUrl,string apiToken)
    {
      ServiceUrl = serviceUrl;
      ApiUrl = apiUrl;
      ApiToken = apiToken;
    }
  }
}
