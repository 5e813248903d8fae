/*
 * Models for login: a LoginRequest bundles credentials with device details stamped with the app
 * version constant, and a ValidationResult carries a list of ValidationMessage values, a refresh
 * flag and the user record. StringEnumConverter makes the enum serialize as its names, so JSON
 * carries text such as "EventClosed" rather than numbers.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System;
using System.Collections.Generic;
using System.Linq;

namespace expo.Models
{
  [JsonConverter(typeof(StringEnumConverter))]
  public enum ValidationMessage
  {
    /// <summary>
    /// 0
    /// </summary>
    InValid,
    /// <summary>
    /// 1
    /// </summary>
    NotActivated,
    /// <summary>
    /// 2
    /// </summary>
    NotAcceptedTermsConditions,
    /// <summary>
    /// 3
    /// </summary>
    EventClosed,
    /// <summary>
    /// 4
    /// </summary>
    Valid
  }

  public class DeviceInfo
  {
    public string Id { get; set; }

    public int AppVersionNo { get; set; }

  }
  public class LoginRequest
  {

    /// <summary>
    /// Device details are built here, so every request made through this constructor carries the
    /// app version from Utility.Constants.
    /// </summary>
    public LoginRequest(string username, int pin, string deviceId)
    {
      UserName = username;
      Pin = pin;
      Device = new DeviceInfo {
        Id = deviceId,
        AppVersionNo = Utility.Constants.AppVersion
      };
    }
	  public string UserName { get; set; }
    public int Pin { get; set; }

    public DeviceInfo Device { get; set; }

  }

  public class User: BaseDbRecord
  {
		public User()
		{
      // Name starts empty rather than null.
      Name = string.Empty;
		}
    public int Id { get; set; }
    public string UserName { get; set; }

    public string Name { get; set; }
    public int Pin { get; set; }
    public DateTime LastLoginDate { get; set; }
    public bool isRetailer { get; set; }
    public bool isGroupOwner { get; set; }
    public bool isSupplier { get; set; }
    public bool AcceptTermsNConditions { get; set; }
    public bool Activated { get; set; }
    public int CBCode { get; set; }
    public string EventName { get; set; }
    public TradeshowEndTimes TradeshowEndTimes { get; set; }
  }

  public class ValidationResult
	{
    public ValidationResult()
    {
      Messages = new List<ValidationMessage>();
    }
    public IList<ValidationMessage> Messages { get; set; }
    public bool NeedsDataRefresh { get; set; }
    public User User { get; set; }

    /// <summary>
    /// Needs a Valid entry and no NotActivated entry; e.g. [Valid, NotAcceptedTermsConditions]
    /// gives true, [Valid, NotActivated] gives false, and a null or empty list gives false.
    /// </summary>
    public bool isValid()
    {
      if (Messages != null)
      {
        return Messages.Any(m => m == ValidationMessage.Valid) && !Messages.Any(m => m == ValidationMessage.NotActivated);
      }
      return false;
    }
  }
    
}
