using UnityEngine;
using UnityEngine.UI;
using System.Diagnostics;
using Debug = UnityEngine.Debug;



/// <summary>
/// Screen that adds nothing beyond what BaseScreenHandler provides.
/// </summary>
public class VersionChangeLogsHandler : BaseScreenHandler
{
}
