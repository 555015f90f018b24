/*
 * Carries one test outcome: the button name, the exception raised (if any), and whether the result
 * was inconclusive.
 */
using System;

namespace PlatinumView
{
	public class TestResult 
	{
    	public Exception Error;
    	public bool isInconclusive;
   	 	/// <summary>
   	 	/// The empty-string default is always replaced by the constructor, which stores buttonName
   	 	/// as given.
   	 	/// </summary>
   	 	public string button = "";

    	public TestResult(string buttonName, Exception exception, bool inconclusive)
    	{
       		Error = exception;
  	     button = buttonName;
   	     isInconclusive = inconclusive;
  	 	}
	}
}
