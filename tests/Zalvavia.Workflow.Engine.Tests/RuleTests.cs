using Microsoft.Extensions.Logging.Abstractions;
using Zalvavia.Workflow.Common.Extensions;
using Zalvavia.Workflow.Engine.Profiles;
using Zalvavia.Workflow.Engine.Testing;
using Xunit;

namespace Zalvavia.Workflow.Engine.Tests;

/// <summary>
/// The rules a job run rests on: profile reading, conditions, variables and the console's
/// command-line handling.
/// </summary>
public class RuleTests : IDisposable
{
    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    private IEngineContainer LoadJobProfile()
    {
        var engine = _harness.CreateEngine();
        engine.LoadProfile(_harness.WriteFile("profiles/job.xml", JobTests.JobProfile()), "en-US");
        return engine;
    }

    [Fact]
    public void Profile_reader_builds_groups_loops_and_wraps_conditional_rules()
    {
        using var engine = LoadJobProfile();

        var group = Assert.Single(engine.LoadedProfile.GetRootGroups(false));
        Assert.Equal("Checks", group.Name);
        var children = group.Children.ToArray();
        Assert.IsAssignableFrom<IWorkflowActivity>(children[0]);
        var loop = Assert.IsType<WorkflowLoop>(children[1]);
        Assert.Equal("file=[enum]data.json,missing.json", loop.LoopExpression);
        Assert.Equal(new[] { "l1init", "r2" }, loop.Children.Select(child => child.Guid));
        var condition = Assert.IsType<WorkflowCondition>(children[2]);
        Assert.Equal("eq_str[{{p_escaped}},{{p_expected}}]", condition.Condition);
        Assert.Equal("r3", Assert.Single(condition.YesBranch).Guid);
        Assert.Equal("false", engine.GetVariable<string>("r_editor_debug"));
    }

    [Fact]
    public void Profile_that_breaks_the_schema_is_refused()
    {
        using var engine = _harness.CreateEngine();
        var profile = _harness.WriteFile("profiles/bad.xml", JobTests.JobProfile().Replace(" progress_anchor=\"0\"", string.Empty));

        var exception = Assert.ThrowsAny<Exception>(() => engine.LoadProfile(profile, "en-US"));
        Assert.Equal("The profile is not valid.", exception.Message);
        Assert.Null(engine.LoadedProfile);
    }

    [Theory]
    [InlineData("True", true)]
    [InlineData("!true", false)]
    [InlineData("false || TRUE && false", false)]
    [InlineData("(false || true) && !false", true)]
    [InlineData("!(true && false) && true", true)]
    public void Boolean_evaluator_applies_not_and_or_with_parentheses(string expression, bool expected)
        => Assert.Equal(expected, new BooleanEvaluator().Evaluate(expression));

    [Theory]
    [InlineData("true &&")]
    [InlineData("(true")]
    [InlineData("yes")]
    public void Boolean_evaluator_rejects_what_is_no_boolean_expression(string expression)
        => Assert.Throws<FormatException>(() => new BooleanEvaluator().Evaluate(expression));

    [Theory]
    [InlineData("eq_str[{{p_name}},json] && !eq_num[{{p_count}},3]", true)]
    [InlineData("gt_num[{{p_count}},10]", false)]
    [InlineData("contains_nocase[{{p_name}},SO] || {{p_flag}}", true)]
    [InlineData("{{p_flag}} && {{p_unknown}}", false)]
    public void Conditions_resolve_variables_and_compare_functions(string condition, bool expected)
    {
        using var engine = LoadJobProfile();
        engine.SetVariable("p_name", "json");
        engine.SetVariable("p_count", "4");
        engine.SetVariable("p_flag", true);

        Assert.Equal(expected, engine.EvaluateCondition(condition));
    }

    [Fact]
    public void Variables_resolve_nested_references_case_insensitively_and_escape_for_regex()
    {
        var variables = new VariableStore(NullLogger<VariableStore>.Instance, [], value => value);
        variables.Set("P_File", "data.json");
        variables.Set("p_pattern", "{{p_file}}$");

        Assert.Equal("data.json$", variables.ResolveVariables("{{p_pattern}}", false));
        Assert.Equal(@"data\.json$", variables.ResolveVariables("{{p_file}}$", true));
        Assert.Equal("{{p_missing}}", variables.ResolveVariables("{{p_missing}}", false));
        Assert.Equal("data.json", variables.Get<string>("p_file"));
        Assert.Throws<ArgumentException>(() => variables.Get<string>("p_missing"));
    }

    [Fact]
    public void Loop_runs_its_body_after_a_debug_step_of_its_init_rule()
    {
        var jobProfile = JobTests.JobProfile();
        using var engine = _harness.CreateEngine();
        engine.LoadProfile(_harness.WriteFile("profiles/loop.xml", jobProfile[..jobProfile.IndexOf("  <group")] + """
              <group guid="g1" id="G1" name="Checks" enabled="true" visible="true" progress_anchor="0" show_in_summary="true">
                <loop guid="l1" id="L1" name="Each file" enabled="true" visible="true" progress_anchor="0" foreach="file=[enum]data.json,missing.json">
                  <rule guid="l1init" id="L1I" name="Loop init" enabled="true" visible="false" progress_anchor="0" loopinit="true">
                    <implementation internal_id="a1">
                      <meta name="id">{24FDF41-FB2B-46E9-B4F5-0CF62C93B1A5}</meta>
                      <param name="json_string">[mod_param:file]</param>
                      <param name="save_value_to_variable">p_current_file</param>
                    </implementation>
                  </rule>
                  <rule guid="r2" id="R2" name="Body" enabled="true" visible="true" progress_anchor="0" severity="1">
                    <implementation internal_id="a2">
                      <meta name="id">{24FDF41-FB2B-46E9-B4F5-0CF62C93B1A5}</meta>
                      <param name="json_string">{{p_current_file}}</param>
                      <param name="save_value_to_variable">p_body_file</param>
                    </implementation>
                  </rule>
                </loop>
              </group>
            </profile>
            """), "en-US");

        engine.RunSubset(true, "l1init", null, "a1");
        Assert.True(Task.Run(() => engine.RunSubset(true, "l1")).Wait(TimeSpan.FromMinutes(1)), "The loop waits for its init rule.");

        Assert.Equal("missing.json", engine.GetVariable<string>("p_body_file"));
    }

    [Fact]
    public void Variables_persisted_with_a_null_value_do_not_stop_the_restore_of_the_others()
    {
        var variables = new VariableStore(NullLogger<VariableStore>.Instance, [], value => value);
        variables.Set<string?>("r_cleared", null);
        variables.Set("r_sequence", "0003");
        variables.PersistVariables(_harness.WorkFolder);

        var restored = new VariableStore(NullLogger<VariableStore>.Instance, [], value => value);
        restored.RestoreVariables(_harness.WorkFolder, false);

        Assert.Equal("0003", restored.Get<string>("r_sequence"));
    }

    [Fact]
    public void Console_takes_variables_parameters_and_batch_mode_from_its_command_line()
    {
        using var console = new global::JobWorkerConsole.JobWorkerConsole(NullLogger<global::JobWorkerConsole.JobWorkerConsole>.Instance, _harness.CreateEngine(), NullLoggerFactory.Instance);
        var parameters = new[] { "/Batch_Mode", "/p_expected:x:y", "/report:/tmp/r", "ignored", "/autoclose:no" }.ParseCommandLineArgs();

        console.ApplyConfigSettings();
        console.ApplyCommandLineParameters(parameters);

        Assert.Equal("x:y", parameters["p_expected"]);
        Assert.False(parameters.ContainsKey("ignored"));
        Assert.True(console.IsAutoClose);
    }
}
