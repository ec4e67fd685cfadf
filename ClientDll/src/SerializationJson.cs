using System;
using System.IO;
using System.Text;
using System.Runtime.Serialization.Json;

public class SerializationJson
{
    public String Serialization(Object RequestCore)
    {
        MemoryStream msSerialization = new MemoryStream();
        
        //Сериализация в BELTADOR_SERVER_2

        DataContractJsonSerializer jsonSerializationBeltadorServer2 = new DataContractJsonSerializer(typeof(RequestAnswer));

        jsonSerializationBeltadorServer2.WriteObject(msSerialization, RequestCore);

        msSerialization.Position = 0;

        StreamReader srSerializationBeltadorServer2 = new StreamReader(msSerialization);


        return srSerializationBeltadorServer2.ReadToEnd();
    }

    public Object DeSerialization(string messageDeSerialization)
    {
        MemoryStream msDeSerialization;

        try
        {
            msDeSerialization = new MemoryStream(Encoding.UTF8.GetBytes(messageDeSerialization));

            DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(RequestAnswer));

            return (RequestAnswer)ser.ReadObject(msDeSerialization);         
        }
        catch
        {
            return new RequestAnswer(0, null, null, null);
        }       
    }
}
