/*
 * Reads a compiled content asset back into a Data object whose only content is a jagged string
 * grid.
 */
using Microsoft.Xna.Framework.Content;

namespace XLSLoader
{
    public class DataReader : ContentTypeReader<Data>
    {
        protected override Data Read(ContentReader input, Data existingInstance)
        {
            Data dataObj = new Data();
            dataObj.Grid = input.ReadObject<string[][]>();

            return dataObj;
        }
    }

    public class Data
    {
        /// <summary>
        /// Excluded from automatic content serialization, so DataReader fills it explicitly.
        /// </summary>
        [ContentSerializerIgnore]
        public string[][] Grid { get; set; }
    }
}
