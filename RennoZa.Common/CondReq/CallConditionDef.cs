using System;

namespace RennoZa.Common.CondReq
{
        /// <summary>
        /// Data for one call condition. Which parN fields matter depends on condType, as the
        /// per-field notes show.
        /// </summary>
        public class CallConditionDef
        {
                /// <summary>
                /// Fields with no listed condition keep their default values and are not read for
                /// that type.
                /// </summary>
                public EnumCallConditionType condType; // тип условия 
                public bool processed; // что с условием 
                public bool isExclusive; // этот вызов монопольный
                public String call_id; // для CallId_Equel, CountCall
                public EnumCallConditionAction nextAction; // для IF
                public String par1s; // для CaderId_Prefix
                public bool par1b; // для SlideShow
                public int par1i; // для FreeTime
                public String par2s; // для CallerId_Ban, CallerId_In
                public bool par2b; // для SlideShow
                public int par2i; // для CountCall
                public String par3s; // для PhoneNumber_Equel, PhoneNumber_ByStartSymbols
                public bool par3b; // для SlideShow
                public int par3i; // для PhoneNumber_ByCountDigits
        }
};
