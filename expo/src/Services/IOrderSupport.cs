/*
 * Contract for narrowing a list of order lines by a filter string.
 */
using expo.Models;
using System.Collections.Generic;

namespace expo.Services
{
  public interface IOrderSupport
  {
    IList<OrderLine> Filter(string filter, IList<OrderLine> source);
  }
}
