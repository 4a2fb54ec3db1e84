namespace DRADELIN.Base.Common.Transactions
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;

    /// <summary>
    /// Вспомогательный класс для исполнения SQL команд
    /// </summary>
    public static class CommandUtils
    {
        /// <summary>
        /// Запросить данные через поток <see cref="SqlDataReader"/> SQL команды
        /// </summary>
        /// <param name="processor">Обработчик данных, полученных от БД</param>
        /// <param name="commandText">Текст SQL комманды, исполняемый в БД</param>
        /// <param name="parameters">Параметры комманды</param>
        /// <param name="transaction">Транзакция, в которой выполняется комманда (может быть <see langword="null"/>)</param>
        public static void ExecuteReader(Action<IDataReader> processor, string commandText, Dictionary<string, object> parameters, IDbTransaction transaction = null)
        {
            if (null == processor)
                throw new ArgumentNullException(nameof(processor));
            if (string.IsNullOrEmpty(commandText))
                throw new ArgumentNullException(nameof(commandText));

            TransactionHelper
                .InTransaction(
                    t =>
                    {
                        using (var cmd = new SqlCommand(commandText, (SqlConnection)t.Connection, (SqlTransaction)t))
                        {
                            if (null != parameters)
                                foreach (var pair in parameters)
                                    cmd.Parameters.AddWithValue(pair.Key, pair.Value);
                            using (var reader = cmd.ExecuteReader())
                            {
                                // With no rows the processor is never called; it is called once
                                // for each row read.
                                if (!reader.HasRows)
                                    return;
                                while (reader.Read())
                                    processor(reader);
                            }
                        }
                    },
                    transaction
                );
        }

        /// <summary>
        /// Вернуть результат SQL команды
        /// </summary>
        /// <typeparam name="TRet">Тип, к которому приводится результат выполнения команды</typeparam>
        /// <param name="mapper">Функция, приводящая результат к указанному типу</param>
        /// <param name="commandText">Текст SQL комманды, исполняемый в БД</param>
        /// <param name="parameters">Параметры комманды</param>
        /// <param name="transaction">Транзакция, в которой выполняется комманда (может быть <see langword="null"/>)</param>
        public static TRet ExecuteScalar<TRet>(Func<object, TRet> mapper, string commandText, Dictionary<string, object> parameters, IDbTransaction transaction = null)
        {
            if (null == mapper)
                throw new ArgumentNullException(nameof(mapper));
            if (string.IsNullOrEmpty(commandText))
                throw new ArgumentNullException(nameof(commandText));

            return TransactionHelper
                .InTransaction(
                    t =>
                    {
                        using (var cmd = new SqlCommand(commandText, (SqlConnection)t.Connection, (SqlTransaction)t))
                        {
                            if (null != parameters)
                                foreach (var pair in parameters)
                                    cmd.Parameters.AddWithValue(pair.Key, pair.Value);
                            // The raw scalar, which may be null or DBNull, is passed to the mapper
                            // unchanged; the mapper has to handle both.
                            return mapper(cmd.ExecuteScalar());
                        }
                    },
                    transaction
                );
        }
    }
}
