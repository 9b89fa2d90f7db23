/*
 * Holds a nested Report type with no members and a static send method whose body is empty.
 */
using UnityEngine;
using Newtonsoft.Json;
using BELNEZA.Client;


public class AutomationReporter
{
	public class Report
	{
	}

	public static void SendAutomationReport( string email, string pwd, Report report )
	{
	}
}
