// Displays the water field (.r) as a blue tint.

texture xWaterTex;
float4x4 xWorldViewProj;

sampler WaterSampler = sampler_state { Texture = <xWaterTex>; MinFilter = Linear; MagFilter = Linear; MipFilter = None; AddressU = Clamp; AddressV = Clamp; };

struct VSInput
{
    float3 Position : POSITION0;
    float4 Color : TEXCOORD0;
    float2 TexCoord : TEXCOORD1;
};

struct VSOutput
{
    float4 Position : POSITION0;
    float2 TexCoord : TEXCOORD0;
};

VSOutput VS(VSInput input)
{
    VSOutput output;
    output.Position = mul(float4(input.Position, 1), xWorldViewProj);
    output.TexCoord = input.TexCoord;
    return output;
}

float4 PS(float2 uv : TEXCOORD0) : COLOR0
{
    float water = saturate(tex2D(WaterSampler, uv).r);
    return float4(float3(0.2, 0.4, 1.0) * water, water);
}

technique WaterShader
{
    pass P0
    {
        VertexShader = compile vs_3_0 VS();
        PixelShader = compile ps_3_0 PS();
    }
}
