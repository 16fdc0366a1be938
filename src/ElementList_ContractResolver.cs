/*
 * Json.NET contract resolvers and converters that shape how layout objects are written out. The
 * hierarchical resolver keeps five members and renames three of them, so a tree of objects is
 * written with key, label, type, icon and children, where children comes from the reversed child
 * list. The flat and dictionary resolvers keep every member except the child lists, the XML node
 * and the SVG strings. Each resolver filters by the property name Json.NET reports, so renaming a
 * model field changes what gets through. The two converters write a string or a byte array as
 * Base64 text and turn it back on read.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Text;

using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

using AppKit;

public class ElementListContractResolver_Hierarchical : DefaultContractResolver {
    public ElementListContractResolver_Hierarchical() {
    }

    protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)  {
        // Names are matched before renaming; FMC_LayoutObject also has a label field, and it is
        // dropped here, so renaming name to label cannot produce two label properties.
        var selectedProperties = new List<string>() {"id", "name", "type", "icon", "children_REVERSED"};

        IList<JsonProperty> oProperties = base.CreateProperties(type, memberSerialization);
        // Applies to every type the serializer meets, so nested children, which are
        // FMC_LayoutObject too, get the same five members; a type with none of these members is
        // written as an empty object.
        oProperties = oProperties.Where(p => selectedProperties.Contains(p.PropertyName)).ToList();

        foreach (JsonProperty oProperty in oProperties) {
            switch (oProperty.PropertyName) {
                case "id":
                    oProperty.PropertyName = "key";
                    break;
                case "name":
                    oProperty.PropertyName = "label";
                    break;
                // Only the reversed list is kept, because the plain children member is filtered
                // out, so output runs last child first; e.g. children [A, B, C] is written as
                // children [C, B, A].
                case "children_REVERSED":
                    oProperty.PropertyName = "children";
                    break;
            }
        }

        return oProperties;
    }
}

public class ElementListContractResolver_Flat : DefaultContractResolver {
    public ElementListContractResolver_Flat() {
    }
    protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization) {
        // Drops the child lists so each object stands alone in the list, and drops node and both
        // SVG strings; everything else is kept, including the getter-only pass-through properties.
        var selectedProperties = new List<string>() {"children", "children_REVERSED", "node", "svg", "svg_LabelWithIcon"};

        IList<JsonProperty> oProperties = base.CreateProperties(type, memberSerialization);
        return oProperties.Where(p => !selectedProperties.Contains(p.PropertyName)).ToList();
    }
}

public class ElementListContractResolver_Dictionary : DefaultContractResolver {
    public ElementListContractResolver_Dictionary() {
    }
    protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization) {
        // Uses the same exclusion list as the flat resolver; changing one list does not change the
        // other.
        var selectedProperties = new List<string>() {"children", "children_REVERSED", "node", "svg", "svg_LabelWithIcon"};

        IList<JsonProperty> oProperties = base.CreateProperties(type, memberSerialization);
        return oProperties.Where(p => !selectedProperties.Contains(p.PropertyName)).ToList();
    }
}

internal class CustomBase64Converter : JsonConverter {
    /// <summary>
    /// Accepts any type; the casts in ReadJson and WriteJson are what limit it to strings.
    /// </summary>
    public override bool CanConvert(Type objectType) {
        return true;
    }


    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
        // Expects a JSON string holding Base64 and reads the bytes as UTF-8; e.g. "SGk=" gives
        // bytes 0x48 0x69 and then "Hi".
        return Encoding.UTF8.GetString(Convert.FromBase64String((string)reader.Value));
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
        // Does the reverse of ReadJson: the string is UTF-8 encoded and then written as Base64, so
        // "Hi" is written as "SGk=".
        writer.WriteValue(Convert.ToBase64String(Encoding.UTF8.GetBytes((string)value)));
    }
}

internal class CustomBase64Converter_Bytes : JsonConverter {
    public override bool CanConvert(Type objectType) {
        return true;
    }


    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer) {
        // Unlike the string converter, this returns the decoded bytes as they are, with no text
        // decoding.
        return Convert.FromBase64String((string)reader.Value);
    }

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) {
        // The value must be a byte array; for any other type the cast fails.
        writer.WriteValue(Convert.ToBase64String((byte[])value));
    }
}
