/*
 * Builds a record of one match participant from JSON, either from a raw string that it parses
 * itself or from an already parsed SimpleJSON node. Both parsing constructors read the same seven
 * keys, turning the id and user key into longs and keeping the rest as strings. Only the node
 * constructor passes the profile picture through base64UrlDecodeString, so the same JSON gives a
 * decoded picture string by one path and the encoded text by the other. Public getters expose the
 * fields, and the setters are private, so callers cannot change values after construction.
 */
using System.Text;

public class GumblerMatchParticipant {
	
	/// <summary>
	/// JSON key names read by both parsing constructors, so changing one affects both paths.
	/// </summary>
	private static string JSON_PARTICIPANT_ID 				= "participantId";
    private static string JSON_PARTICIPANT_USER_KEY 		= "participantUserKey";
    private static string JSON_PARTICIPANT_NAME 			= "participantName";
    private static string JSON_PARTICIPANT_NAME_FIRST_PART 	= "participantNameFirstPart";
    private static string JSON_PARTICIPANT_PROFILE_PICTURE 	= "participantProfilePicture";
    private static string JSON_PARTICIPANT_STAKE 			= "participantStake";
    private static string JSON_PARTICIPANT_CURRENCY_STRING 	= "participantCurrencyString";
    
	private long id;
    private long userKey;
    private string name;
    private string nameFirstPart;
    private string profilePicture;
    private string stake;
    private string currencyString;
    
    public GumblerMatchParticipant() {
    	
    }
    
    /// <summary>
    /// If parsing yields null, every field keeps its default: zero for the longs and null for the
    /// strings.
    /// </summary>
    public GumblerMatchParticipant(string jsonString) {
  		SimpleJSON.JSONNode node = SimpleJSON.JSON.Parse(jsonString);
  		if (node != null) {
  			// TryParse writes zero into the field when the value is missing or not a whole number,
  			// so "12a" gives id 0 and throws no exception.
  			long.TryParse(node[JSON_PARTICIPANT_ID].Value, out id);
	        long.TryParse(node[JSON_PARTICIPANT_USER_KEY].Value, out userKey);
	        name                    = (string) node[JSON_PARTICIPANT_NAME];
	        nameFirstPart           = (string) node[JSON_PARTICIPANT_NAME_FIRST_PART];
	        profilePicture          = (string) node[JSON_PARTICIPANT_PROFILE_PICTURE];
	        stake                   = (string) node[JSON_PARTICIPANT_STAKE];
	        currencyString          = (string) node[JSON_PARTICIPANT_CURRENCY_STRING];
  		}
    }
    
    public GumblerMatchParticipant(SimpleJSON.JSONNode node) {
    	if (node != null) {
	        long.TryParse(node[JSON_PARTICIPANT_ID].Value, out id);
	        long.TryParse(node[JSON_PARTICIPANT_USER_KEY].Value, out userKey);
	        name                    = (string) node[JSON_PARTICIPANT_NAME];
	        nameFirstPart           = (string) node[JSON_PARTICIPANT_NAME_FIRST_PART];
	        // Decoding runs on this path only; FromBase64String throws FormatException on
	        // malformed text, and that exception escapes this constructor.
	        profilePicture          = base64UrlDecodeString((string) node[JSON_PARTICIPANT_PROFILE_PICTURE]);
	        stake                   = (string) node[JSON_PARTICIPANT_STAKE];
	        currencyString          = (string) node[JSON_PARTICIPANT_CURRENCY_STRING];
    	}    	
    }

	/// <summary>
	/// Maps URL-safe characters back to standard Base64 before decoding, so "ab-_,," becomes
	/// "ab+/==", then reads the bytes as UTF-8; null input returns null.
	/// </summary>
	private static string base64UrlDecodeString(string base64UrlEncodedString) {
    	if (base64UrlEncodedString != null) {
    		// first replace - with +
    		base64UrlEncodedString = base64UrlEncodedString.Replace('-', '+');
			// then replace _ with /
			base64UrlEncodedString = base64UrlEncodedString.Replace('_', '/');
			// finally, replace , with =
			base64UrlEncodedString = base64UrlEncodedString.Replace(',', '=');
			
			
			byte[] data = System.Convert.FromBase64String(base64UrlEncodedString);
			return Encoding.UTF8.GetString(data);
    	}
    	return null;    	
    }        
    
    /// <summary>
    /// Puts each field on its own line as "name: value", and null strings show as empty.
    /// </summary>
    public override string ToString() {
    	string result = "id: " + id + "\n" + 
	   		"userKey: " + userKey + "\n" +
	   		"name: " + name + "\n" +
	   		"nameFirstPart: " + nameFirstPart + "\n" +
	   		"profilePicture: " + profilePicture + "\n" +
	   		"stake: " + stake + "\n" +
	   		"currencyString: " + currencyString + "\n";

    	return result;
   }

   	public long getId() {
   		return id;
   	}

   	public long getUserKey() { 
   		return userKey;
   	}

   	public string getName() {
   		return name;
   	}

   	public string getNameFirstPart() {
   		return nameFirstPart;     	
   	}

   	public string getProfilePicture() {
   		return profilePicture;
   	}

   	public string getStake() {
   		return stake;
   	}

   	public string getCurrencyString() {
   		return currencyString;
   	}	
   	
	private void setId(long id) {
		this.id = id;
	}

	private void setUserKey(long userKey) {
		this.userKey = userKey;
	}

	private void setName(string name) {
		this.name = name;
	}

	private void setNameFirstPart(string nameFirstPart) {
		this.nameFirstPart = nameFirstPart;
	}

	private void setProfilePicture(string profilePicture) {
		this.profilePicture = profilePicture;
	}
	
	
	private void setStake(string stake) {
		this.stake = stake;
	}

	private void setCurrencyString(string currencyString) {
		this.currencyString = currencyString;
	}
}
