/*
 * Reports a named event by calling the static sendEvent method of an Android Java class, passing
 * the event name and the current development-mode flag.
 */
using UnityEngine;

public class GumblerEventLogger {
	public static string GUMBLER_EVENT_INSTALL = "install";
	public static string GUMBLER_EVENT_INSTALL_MIDDLE_PAGE = "install_middle_page";
	
	public static void sendEvent(string eventName) {
		AndroidJavaClass gumblerJavaClass = new AndroidJavaClass("com.gumbler.sdk.GumblerUnity");	
   		object[] param = {eventName, Gumbler.getIsGumblerDevelopmentMode()};		   		   			
	    gumblerJavaClass.CallStatic("sendEvent",param);  	   
	}
}
