using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LinqToDB.Data;
using Nop.Core.Infrastructure;
using Nop.Data.DataProviders;

namespace MelveVo.Plugin.Misc.SpeedFilters.Data;

public class MsSqlAdvancedNopDataProvider : MsSqlNopDataProvider
{
    #region Methods
    /// <summary>
    /// Executes stored procedure and direction output parameters.
    /// </summary>
    /// <typeparam name="T">Returning type</typeparam>
    /// <param name="procedureName">Stored procedure name</param>
    /// <param name="parameters">Stored procedure parameters</param>
    public Task<T> QueryProcMultipleAsync<T>(string procedureName, params DataParameter[] parameters) where T : class
    {
        using var dataContext = CreateDataConnection();

        var commandInfo = new CommandInfo(dataContext, procedureName, parameters);

        var result = commandInfo.QueryProcMultiple<T>();

        SetOutputDataParameters(dataContext, parameters);

        return Task.FromResult(result);
    }

    /// <summary>
    /// Executes stored procedure and direction output parameters.
    /// </summary>
    /// <typeparam name="T">Returning type</typeparam>
    /// <param name="procedureName">Stored procedure name</param>
    /// <param name="parameters">Stored procedure parameters</param>
    public async Task<T> ExecuteStoredProcedureAsync<T>(string procedureName, params DataParameter[] parameters)
    {
        using var dataContext = CreateDataConnection();

        var commandInfo = new CommandInfo(dataContext, procedureName, parameters);

        var result = await commandInfo.ExecuteProcAsync<T>();

        SetOutputDataParameters(dataContext, parameters);

        return result;
    }

    /// <summary>
    /// Executes stored procedure and direction output parameters.
    /// </summary>
    /// <param name="procedureName">Stored procedure name</param>
    /// <param name="parameters">Stored procedure parameters</param>
    public async Task<int> ExecuteStoredProcedureAsync(string procedureName, params DataParameter[] parameters)
    {
        using var dataContext = CreateDataConnection();

        var commandInfo = new CommandInfo(dataContext, procedureName, parameters);

        var result = await commandInfo.ExecuteProcAsync();

        SetOutputDataParameters(dataContext, parameters);

        return result;
    }
    #endregion

    #region Utilities
    /// <summary>
    /// Set output values on the procedure parameters.
    /// </summary>
    /// <param name="dataConnection">The current data connection used for calling the procedure.</param>
    /// <param name="parameter">Output parameters</param>
    private void SetOutputDataParameter(DataConnection dataConnection, DataParameter parameter)
    {
        if (dataConnection == null)
            throw new ArgumentNullException(nameof(dataConnection));

        if (parameter == null)
            throw new ArgumentNullException(nameof(parameter));
    }

    /// <summary>
    /// Set output values on the procedure parameters.
    /// </summary>
    /// <param name="dataConnection">The current data connection used for calling the procedure.</param>
    /// <param name="parameters">Output parameters.</param>
    private void SetOutputDataParameters(DataConnection dataConnection, DataParameter[] parameters)
    {
        //parameter are not passed
        if (parameters is null || parameters.Length == 0)
            return;

        //set output values on the procedure parameters
        foreach (var outputParameter in parameters.Where(parameter =>
            parameter.Direction == ParameterDirection.Output))
        {
            SetOutputDataParameter(dataConnection, outputParameter);
        }
    }

    /// <summary>
    /// Execute SQL script
    /// </summary>
    /// <param name="fileProvider">File provider</param>
    /// <param name="filePath">Path to file with SQL commands</param>
    protected async Task ExecuteSqlScriptFromFileAsync(INopFileProvider fileProvider, string filePath)
    {
        filePath = fileProvider.MapPath(filePath);
        if (!fileProvider.FileExists(filePath))
            return;

        var sql = await fileProvider.ReadAllTextAsync(filePath, Encoding.Default);
        await ExecuteSqlScriptAsync(sql);
    }

    /// <summary>
    /// Execute SQL script
    /// </summary>
    /// <param name="sql">SQL script</param>
    public async Task ExecuteSqlScriptAsync(string sql)
    {
        var commands = GetCommandsFromScript(sql);
        using var dataContext = CreateDataConnection();
        foreach (var command in commands)
            await DataContextExtensions.ExecuteAsync(dataContext, command);
    }

    /// <summary>
    /// Get commands from a script
    /// </summary>
    /// <param name="sql">SQL script</param>
    /// <returns>List of commands</returns>
    private static IList<string> GetCommandsFromScript(string sql)
    {
        var commands = new List<string>();

        sql = Regex.Replace(sql, @"\\\r?\n", string.Empty);
        var batches = Regex.Split(sql, @"^\s*(GO[ \t]+[0-9]+|GO)(?:\s+|$)",
            RegexOptions.IgnoreCase | RegexOptions.Multiline);

        for (var i = 0; i < batches.Length; i++)
        {
            if (string.IsNullOrWhiteSpace(batches[i]) || batches[i].StartsWith("GO", StringComparison.OrdinalIgnoreCase))
                continue;

            var count = 1;
            if (i != batches.Length - 1 && batches[i + 1].StartsWith("GO", StringComparison.OrdinalIgnoreCase))
            {
                var match = Regex.Match(batches[i + 1], "([0-9]+)");
                if (match.Success)
                    count = int.Parse(match.Value);
            }

            var builder = new StringBuilder();
            for (var j = 0; j < count; j++)
            {
                builder.Append(batches[i]);
                if (i == batches.Length - 1)
                    builder.AppendLine();
            }

            commands.Add(builder.ToString());
        }

        return commands;
    }
    #endregion
}
