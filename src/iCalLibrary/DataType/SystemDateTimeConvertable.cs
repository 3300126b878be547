using System;
namespace iCalLibrary.DataType
{
    /// <summary>
    /// seing as our app we do no want to typecast from normal sys DateTime 
    /// , we want the types carefuly defined and for that we need validations
    /// this is were the types that inherit from this bare shell need to implement
    /// </summary>    
    public interface SystemDateTimeConvertable
    {
        /// <summary>
        /// Implementers produce a System.DateTime from their own validated value, not the other way
        /// round.
        /// </summary>
        DateTime toSystemTime();
    }
}
