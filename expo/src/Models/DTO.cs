/*
 * Plain data shapes for an order submission: an OrderModel pairs device details (platform, device
 * and version strings) with the order lines it carries.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace expo.Models
{
  public class OrderModel
  {
    public OrderModel()
    {
    }
    
    public DeviceInfoModel DeviceInfo { get; set; }

    public IList<OrderLine> OrderLines { get; set; }
  }

  public class DeviceInfoModel
  {
    public DeviceInfoModel()
    {
    }

    public string Platform { get; set; }
    public string Device { get; set; }
    public string Version { get; set; }

  }
}
