/*
 * Holds an interval, a start time and a stop time as public double fields.
 */
namespace Briririo.Zalvimex.Prime.Models
{
    using System.ServiceModel;

  public class DataMovementParams
  {
    public double _interval;
    public double _startTime;
    public double _stopTime;
  }
  }
