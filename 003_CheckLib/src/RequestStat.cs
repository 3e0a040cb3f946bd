/*
 * Builds a record of a request's commands and text lengths: the constructor copies every
 * RequestBase property by reflection, then takes the command names from the request's exact
 * runtime type.
 */
using System.Reflection;
using CheckLib.Generate;

namespace CheckLib
{
    public class RequestStat : RequestBase
    {
        public int? CheckTextLength { get; set; }
        public int? GenerateTextLength { get; set; }
        public int? UserId { get; set; }
        
        public CommandName[]? CommandNames { get; set; }
        /// <summary>
        /// Prefers the check length, then the generate length, else 0; null and 300 give 300.
        /// </summary>
        public int AllTextLenght => CheckTextLength ?? GenerateTextLength ?? 0;

        public RequestStat() { }
        
        public RequestStat(RequestBase requestBase)
        {
            foreach (var propertyInfo in typeof(RequestBase).GetProperties())
            {
                propertyInfo.SetValue(this, propertyInfo.GetValue(requestBase));
            }


            // This is an exact type match, so subclasses of either request type leave CommandNames
            // null.
            if (requestBase.GetType() == typeof(CheckRequest))
            {
                CommandNames = ((CheckRequest)requestBase).CheckCommandNames;
                return;
            }
            
            if (requestBase.GetType() == typeof(GenerateRequest))
            {
                CommandNames = new[] { ((GenerateRequest)requestBase).GenerateCommandName };
            }
        }
    }
}
