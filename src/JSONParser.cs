using System.Collections;
using System.Reflection;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reads the content service's reply into a TargetData. The JSON keys are the member names. A missing
/// string reads "" and a missing list reads empty; list items are read as strings.
/// </summary>
public class JSONParser
{
	public TargetData ParseString(string text) {
		JObject json = JObject.Parse(text);
		TargetData data = new TargetData();
		foreach(FieldInfo field in typeof(TargetData).GetFields()) {
			JToken token = json[field.Name];
			if(field.FieldType == typeof(ArrayList)) {
				ArrayList list = new ArrayList();
				if(token != null) {
					foreach(JToken item in token) {
						list.Add((string) item);
					}
				}
				field.SetValue(data, list);
			} else {
				field.SetValue(data, token == null ? "" : (string) token);
			}
		}
		return data;
	}
}
