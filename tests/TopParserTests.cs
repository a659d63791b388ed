using Top.Api.Parser;
using Top.Api.Response;
using Xunit;

namespace Tests
{
    public class TopParserTests
    {
        [Fact]
        public void ErrorAnswerCarriesTheSubCodeThatUploadRetriesOn()
        {
            var body = "{\"error_response\":{\"code\":15,\"msg\":\"Remote service error\",\"sub_code\":\"isv.pictureServiceClient-service-error:CATEGORY_NOTEXIST\",\"sub_msg\":\"no category\"}}";
            var rsp = new TopJsonParser<PictureUploadResponse>().Parse(body);
            Assert.True(rsp.IsError);
            Assert.Equal("15", rsp.ErrCode);
            Assert.Equal("isv.pictureServiceClient-service-error:CATEGORY_NOTEXIST", rsp.SubErrCode);
            Assert.Equal(body, rsp.Body);
        }

        [Fact]
        public void WrappedListIsRead()
        {
            var body = "{\"picture_category_get_response\":{\"picture_categories\":{\"picture_category\":[{\"picture_category_id\":7,\"picture_category_name\":\"a\"}]}}}";
            var rsp = new TopJsonParser<PictureCategoryGetResponse>().Parse(body);
            Assert.False(rsp.IsError);
            Assert.Equal(7L, Assert.Single(rsp.PictureCategories).PictureCategoryId);
        }
    }
}
