/*
 * Models a survey as a tree in which a Survey holds Questions and each Answer may hold follow-up
 * Questions, so nesting can go to any depth. SurveyContainer wraps one Survey with item, version
 * and type fields and renders it to XML through EzSerializer in its private Xml property.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace GalvaRix.Survey
{
    public class SurveyContainer
    {
        public Int16 ItemId { get; set; }
        public byte Version { get; set; }
        public byte Type { get; set; }
        public Survey Survey { get; set; }

        public void Save()
        {

        }
        public void Create()
        {

        }



        private string Xml
        {
            get
            {
                EZCommon.EzSerializer<Survey> s = new EZCommon.EzSerializer<Survey>();
                return s.Serialize(this.Survey);
            }

        }
    }

    public class Survey
    {
        public string Desc { get; set; }
        public List<Question> Questions { get; set; }
    }

    public class Question
    {
        public string Text { get; set; }
        public List<Answer> Answers { get; set; }
    }

    public class Answer
    {
        public string Value { get; set; }
        public List<Question> Questions { get; set; }
    }





}
