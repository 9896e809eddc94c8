/*
 * Objects exposing connection ports, and a flags enum for port direction where InputOutput
 * combines both bits.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace LorsaRa.Common.Connections
{
  public interface IHaveConnectionPorts
  {
    IEnumerable<IConnectionPort> Ports { get; }
  }

  [Flags]
  public enum IOTypes { None = 0, Input = 0x1, Output = 0x2, InputOutput = Input | Output }
}
