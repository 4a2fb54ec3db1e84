/*
 * Stores a blob record as a SmartTask row in the Blobs table. The bytes are kept GZip-compressed
 * in Data and are exposed decompressed through UncompressedData. Loading a row copies the Data
 * column into Data, turning DBNull into null. Insert and update commands get a @Data parameter
 * only when Data is non-null. BlobFactory reads TableName so that it queries the same table.
 */
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using DRADELIN.Base.Common.OldTasks;

namespace DRADELIN.Base.Common.Blobs
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using global::OBBELOR.Libs.Services.Tasks;

    public class Blob : SmartTask
    {
        public const string TableName = "Blobs";

        private const string DataFieldName = "Data";

        /// <summary>
        /// Получить и записать несжатые данные файла
        /// </summary>
        public byte[] UncompressedData
        {
            // Each read decompresses a fresh copy of Data into a new array. A null Data gives
            // null, not an empty array.
            get
            {
                var compData = this.Data;
                if (null == compData)
                    return null;
                using (var dataStream = new MemoryStream())
                {
                    using (var compStream = new MemoryStream(compData))
                    using (var gzip = new GZipStream(compStream, CompressionMode.Decompress))
                    {
                        gzip.CopyTo(dataStream);
                    }
                    return dataStream.ToArray();
                }
            }
            // Assigning null clears Data. Any other array, including an empty one, is compressed
            // and replaces Data.
            set
            {
                var data = value;
                if (null == data)
                {
                    Data = null;
                    return;
                }
                using (var compStream = new MemoryStream())
                {
                    using (var gzip = new GZipStream(compStream, CompressionMode.Compress))
                    using (var dataStream = new MemoryStream(data))
                    {
                        dataStream.CopyTo(gzip);
                    }
                    // ToArray runs only after the GZip stream is disposed, so its last block and
                    // footer are already written. MemoryStream.ToArray still works on the closed
                    // stream.
                    Data = compStream.ToArray();
                }
            }
        }

        public byte[] Data { get; set; }

        public Blob() { }

        /// <summary>
        /// DefaultTaskItemsFactory.GetById finds this (long) constructor and the (long,
        /// IDbTransaction) one below by reflection.
        /// </summary>
        public Blob(long id)
            : base(id)
        { }

        public Blob(long id, IDbTransaction transaction)
            : base(id, transaction)
        { }

        public Blob(Task task)
            : base(task)
        {
        }

        protected override string GetTableName()
        {
            return TableName;
        }

        protected override void PreUpdate()
        {
        }

        protected override void PreAdd()
        {
        }

        protected override void LoadAdditionalFields(SqlDataReader reader)
        {
            base.LoadAdditionalFields(reader);

            // The column is read under the name Data, the same name used for the @Data parameter
            // when adding and updating.
            var bytes = reader[DataFieldName];
            if (DBNull.Value == bytes)
            {
                Data = null;
                return;
            }
            Data = (byte[])bytes;
        }

        protected override void AddAdditionalFields(SqlCommand cmd)
        {
            base.AddAdditionalFields(cmd);
            if (null != Data)
                cmd.Parameters.AddWithValue("@" + DataFieldName, Data);
        }

        protected override void UpdateAdditionalFields(SqlCommand cmd)
        {
            base.UpdateAdditionalFields(cmd);
            if (null != Data)
                cmd.Parameters.AddWithValue("@" + DataFieldName, Data);
        }
    }
}
