/*
 * Builds HL7 acknowledgement messages, each an MSH segment followed by an MSA segment, in reply to
 * an incoming message, using the IFlavor created in the constructor. The three public Build
 * methods differ only in the MSA.1 code they pass to BuildSpecificMessage. That method copies
 * routing, processing and version fields from the incoming MSH, with sender and receiver swapped,
 * or writes "Parsing Error" in their place when the incoming message is null. Set ApplicationName
 * and Facility before building, since they fill MSH.3 and MSH.4.
 */
using IHL7;
using System;
using System.Collections.Generic;
using System.Text;

namespace HL7MSG
{
    public class AckBuilder
    {
        /// <summary>
        /// Selects the MSA.1 code: AppAck gives "AA", AppError gives "AE" and AppReject gives "AR".
        /// </summary>
        public enum AckCode
        {
            AppAck=0,
            AppError=1,
            AppReject=2
        }

        public enum ErrorType
        { 
            NoError=0,
            MessageParseFailed=1,        
            MessageTypeNotSupported=2,
            BasicSecurityCheckFailed=3    
        }

 
        /// <summary>
        /// Message factory for the version and segment separator given to the constructor; every
        /// acknowledgement is created from it.
        /// </summary>
        private IFlavor flv;

        private string _appName;
        private string _facility;
        /// <summary>
        /// When true and an incoming message exists, MSH.4 of the ack takes the incoming MSH.6, the
        /// facility the message was addressed to, instead of Facility.
        /// </summary>
        private bool _GetSendingFromIncomingMessage;

        public string ApplicationName
        {
            get
            {
                return _appName;
            }
            set
            {
                _appName = value;
            }
        }

        public string Facility
        {
            get
            {
                return _facility;
            }
            set 
            {
                _facility = value;
            }
        }

        public bool GetSendingFromIncomingMessage
        {
            get
            {
                return _GetSendingFromIncomingMessage;
            }
            set
            {
                _GetSendingFromIncomingMessage = value;
            }
        }


        /// <summary>
        /// Constructor for Acknowledgement Builder class
        /// </summary>
        /// <param name="MsgVersion"></param>
        /// <param name="SegmentSeparator"></param>
        public AckBuilder(string MsgVersion, string SegmentSeparator)
        {
            // The first command-line argument is the executable path; everything after the last
            // backslash is cut off and the backslash is kept, so the factory gets the program's
            // folder. With no backslash, LastIndexOf gives -1 and the path becomes empty.
            string dllPath = System.Environment.GetCommandLineArgs()[0];
            dllPath = dllPath.Remove(dllPath.LastIndexOf(@"\") + 1);
            flv = HL7Library.FlavorFactory.CreateFlavor(dllPath, MsgVersion, SegmentSeparator);                 
        }

        /// <summary>
        /// returns dateTimeStampString
        /// </summary>
        /// <returns></returns>
        private string GetDateTimeStampString()
        {
            // Produces twelve zero-padded digits in local time, in the order year, month, day,
            // hour, minute, with no seconds, for MSH.7.
            DateTime now = DateTime.Now;
            return now.Year.ToString("D4") + now.Month.ToString("D2")
                + now.Day.ToString("D2") + now.Hour.ToString("D2") 
                + now.Minute.ToString("D2");
        }


        /// <summary>
        /// Build application Ack Message
        /// </summary>
        /// <param name="msg">Request message</param>
        /// <returns>HL7 acknowledgment</returns>
        public IMessage BuildAckMessage(IMessage msg)
        { 
            return BuildSpecificMessage(msg, AckCode.AppAck, ErrorType.NoError,"");
        }

        /// <summary>
        /// Build application Error Message
        /// </summary>
        /// <param name="msg">Request message</param>
        /// <param name="errType">Error type</param>
        /// <param name="explain">Error description</param>
        /// <returns>HL7 acknowledgment</returns>
        public IMessage BuildErrorMessage(IMessage msg, ErrorType errType, string explain)
        {
            return BuildSpecificMessage(msg, AckCode.AppError, errType, explain);
        }

        /// <summary>
        /// Build application Reject Message
        /// </summary>
        /// <param name="msg">Request message</param>
        /// <param name="errType">Error type</param>
        /// <param name="explain">Error description</param>
        /// <returns>HL7 acknowledgment</returns>
        public IMessage BuildRejectMessage(IMessage msg, ErrorType errType,string explain)
        {
            return BuildSpecificMessage(msg,AckCode.AppReject ,errType,explain);
        }


        /// <summary>
        /// BuildSpecificMessage - create the acknowledgment message.
        /// <param name="msg">Message to be acknowledged</param>
        /// <param name="ackType">Ack code</param>
        /// <param name="errType">Error type</param>
        /// <param name="explain">Explanation for the error</param>
        /// <returns></returns>
        private IMessage BuildSpecificMessage(IMessage msg, AckCode ackType, ErrorType errType, string explain)
        {
            // The ack's own control ID is "ACK" followed by a 17-digit local timestamp down to
            // milliseconds, 20 characters in all, so two acks built in the same millisecond get
            // the same ID.
            string strMsgCntrlID = "ACK" + DateTime.Now.ToString("yyyyMMddHHmmssfff"); //Message Control ID
            // Echoed in MSA.2; it keeps the "Parsing Error" text when there is no incoming message
            // to read it from.
            string msgCntrlID = "Parsing Error";

            if (msg != null)
            {
                // Positions the incoming message on its first segment, MSH, so this read and every
                // later ReadFieldValue on msg return MSH fields.
                msg.ReadFirstSegm();                  
                msgCntrlID = msg.ReadFieldValue(10); //MSH.10 Message Control ID
            }            
            
            IMessage outgoingMsg = flv.CreateMessage();

            //MSH
            outgoingMsg.InsertSegment("MSH"); //MSH segment
            outgoingMsg.PutField("|"  ,1);    //MSH.1 Field Separator -- don't forget to set also Message Encoding delimiters
            outgoingMsg.PutField("^~\\&",2);    //MSH.2 Encoding Characters 
            outgoingMsg.PutField(ApplicationName,3);   //MSH.3 Sending Application

            if (!_GetSendingFromIncomingMessage || msg == null)
                outgoingMsg.PutField(Facility,4);          //MSH.4 Sending Facility
            else
                outgoingMsg.PutField(msg.ReadFieldValue(6),4);          //MSH.4 Sending Facility


            if (msg != null)
            {
                // Sender and receiver swap: the incoming sending application and facility become
                // the ack's receiving application and facility, so the reply is addressed back to
                // the originator.
                outgoingMsg.PutField(msg.ReadFieldValue(3), 5); //(incomming MSH.3 Sending Application) MSH.5 Reciving Application
                outgoingMsg.PutField(msg.ReadFieldValue(4), 6); //(incomming MSH.4 Sending Facility) MSH.6 Reciving Facility
            }
            else
            {
                outgoingMsg.PutField("Parsing Error", 5);
                outgoingMsg.PutField("Parsing Error", 6); 
            }

            outgoingMsg.PutField(GetDateTimeStampString(), 7); //MSH.7 Date/time stamp
            outgoingMsg.PutField("ACK", 9); //MSH.9 Message type
            if (msg!=null)
               outgoingMsg.PutComponentN(msg.ReadComponentValue(9, 1, 2, 0),9,1);
            outgoingMsg.PutField(strMsgCntrlID, 10); //MSH.10 Message Control ID

            if (msg != null)
            {
                // Processing ID and version are echoed unchanged, so the ack carries the same mode
                // and version as the message it answers.
                outgoingMsg.PutField(msg.ReadFieldValue(11),11); //MSH.11 Processing ID
                outgoingMsg.PutField(msg.ReadFieldValue(12), 12); //MSH.12 Message version
            }
            else
            {
                outgoingMsg.PutField("Parsing Error", 11);
                outgoingMsg.PutField("Parsing Error", 12);
            }

            //MSA
            outgoingMsg.InsertSegment("MSA"); //MSA segment
            // An ackType outside the three defined values leaves MSA.1 empty.
            switch (ackType)
            {
                case AckCode.AppAck:
                    outgoingMsg.PutField("AA", 1); //MSA.1 Ack code
                    break;
                case AckCode.AppError:
                    outgoingMsg.PutField("AE", 1); //MSA.1 Ack code
                    break;
                case AckCode.AppReject:
                    outgoingMsg.PutField("AR", 1); //MSA.1 Ack code
                    break;
            }            
            
            outgoingMsg.PutField(msgCntrlID, 2); //MSA.2 Original msg control ID        

            // MSA.3 is written only for a non-empty explanation. CR LF pairs become spaces because
            // a carriage return ends a segment in HL7 and would otherwise cut the MSA segment
            // short.
            if (explain != "")
                outgoingMsg.PutField(explain.Replace("\r\n", " "), 3);           
            return outgoingMsg;   
        }
    }
}
